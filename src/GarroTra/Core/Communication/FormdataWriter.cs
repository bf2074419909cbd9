/*
 * Builds a multipart/form-data POST to the ticket endpoint and writes it straight into the request
 * stream. Start opens the request. WriteLines turns the public properties of a feedback object
 * into text fields by reflection, WriteFile adds each image and the log file as attachment parts,
 * and the closing boundary ends the body before GetResponse reads the reply. Every part goes
 * through the same chain: a boundary line, the headers, the value, then a CRLF. The request stream
 * and the boundary live in fields shared by all helpers, so the helpers only work between the
 * GetRequestStream call in Start and the Close that follows it.
 */
using GarroTra.Core.Remote;
using GarroTra.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace GarroTra.Core.Communication
{
    /// <summary>
    /// Per-request state is kept in fields, so one instance serves one Start call at a time.
    /// </summary>
    class FormdataWriter
    {
        private string _contentType = "Content-Type: text/plain;";
        private string _charset = "charset=utf-8";
        private string _contentDisposition = "Content-Disposition: form-data;";
        private static FormdataWriter _instance;
        private bool _test = false;
        /// <summary>
        /// When _test is set, every string written to the request is also appended here, and Start
        /// logs the whole copy.
        /// </summary>
        private string _formData = null;
        private Log _log = new Log("FormdataWriter");
        /// <summary>
        /// Starts as six dashes; the Boundary getter and setter use this dash prefix to tell an
        /// unset boundary from one that already has a suffix.
        /// </summary>
        private string _boundary = "------";

        /// <summary>
        /// Created lazily on first read without any locking; the public constructor still allows
        /// separate instances.
        /// </summary>
        public static FormdataWriter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FormdataWriter();
                }

                return _instance;
            }
        }
        public FormdataWriter()
        {
        }
        public string Boundary
        {
            get
            {
                // While the value still ends in five dashes no suffix has been added, so the first
                // read appends the current tick count in hex and later reads return that same
                // string.
                if (_boundary.EndsWith("-----"))
                {
                    _boundary += DateTime.Now.Ticks.ToString("x");
                }
                return _boundary;
            }
            set
            {
                // Keeps everything up to and including the last dash and replaces the rest, so
                // setting "1a2b" on either "------" or "------ff" gives "------1a2b".
                _boundary = _boundary.Substring(0, _boundary.LastIndexOf('-') + 1) + value;
            }
        }

        /// <summary>
        /// Assigned by Start from GetRequestStream; every write helper writes to it and cannot work
        /// while it is null.
        /// </summary>
        private Stream requestStream = null;

        private void WriteCRLF()
        {
            byte[] newLine = Encoding.UTF8.GetBytes("\r\n");
            requestStream.Write(newLine, 0, newLine.Length);
            if (_test)
            {
                _formData += "\r\n";
            }
        }

        /// <summary>
        /// Non-final boundaries end with CRLF so the headers start on the next line; the final one
        /// gets the trailing "--" instead, and Start writes the CRLF after it.
        /// </summary>
        private void WriteBoundaryBytes(bool isFinalBoundary = false)
        {
            string boundaryStr = isFinalBoundary ? "--" + Boundary + "--" : "--" + Boundary + "\r\n";

            byte[] boundaryBytes = Encoding.UTF8.GetBytes(boundaryStr);
            requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
            if (_test)
            {
                _formData += boundaryStr;
            }
        }
        /// <summary>
        /// Writes the headers of a text field: the text/plain type with the UTF-8 charset, the
        /// form-data disposition naming the field, and the empty line that separates headers from
        /// the value.
        /// </summary>
        private void WriteContentDispositionFormDataHeader(string name)
        {
            string header = _contentType + " " + _charset + "\r\n" +
                _contentDisposition + " name=\"" + name + "\"\r\n\r\n";
            byte[] headerBytes = Encoding.UTF8.GetBytes(header);
            requestStream.Write(headerBytes, 0, headerBytes.Length);
            if (_test)
            {
                _formData += header;
            }
        }
        /// <summary>
        /// Every file part is sent under the field name attachments[], so the server receives all
        /// files as one array; the filename carries each file's own name, and every file is
        /// labelled text/plain.
        /// </summary>
        private void WriteContentDispositionFileHeader(string fileName)
        {
            string header = _contentDisposition + " name=\"attachments[]\"; " + $"filename=\"{fileName}\"\r\n"
                + _contentType + "\r\n\r\n";
            byte[] headerBytes = Encoding.UTF8.GetBytes(header);
            requestStream.Write(headerBytes, 0, headerBytes.Length);
            if (_test)
            {
                _formData += header;
            }
        }
        private void WriteString(string data)
        {
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            requestStream.Write(dataBytes, 0, dataBytes.Length);
            if (_test)
            {
                _formData += data;
            }
        }

        /// <summary>
        /// Emits one complete text part; the trailing CRLF ends the value before the next boundary.
        /// </summary>
        private void Write(string name, string value)
        {
            WriteBoundaryBytes();
            WriteContentDispositionFormDataHeader(name);
            WriteString(value);
            WriteCRLF();
        }
        /// <summary>
        /// Emits one file part whose raw bytes follow the headers unchanged; in test mode the bytes
        /// are also decoded as UTF-8, for the logged copy only.
        /// </summary>
        private void Write(string name, byte[] data)
        {
            WriteBoundaryBytes();
            WriteContentDispositionFileHeader(name);
            requestStream.Write(data, 0, data.Length);
            if (_test)
            {
                _formData += Encoding.UTF8.GetString(data);
            }
            WriteCRLF();
        }

        /// <summary>
        /// Each public property becomes one or more fields, and a failure on one property is logged
        /// while the rest are still written. A value whose ToString equals its type's full name,
        /// which is what object.ToString returns when it is not overridden, is treated as a nested
        /// object and recursed into with a bracketed name pattern.
        /// </summary>
        private void WriteLines(object obj, string format = null)
        {
            try
            {
                var props = obj.GetType().GetProperties();
                foreach (var prop in props)
                {
                    try
                    {
                        var value = prop.GetValue(obj);
                        // String collections are written as repeated fields named Name[]; a plain
                        // string is not an IEnumerable<string>, so it stays a single field.
                        if (!(value is IEnumerable<string>))
                        {
                            // A null property value throws here, and the inner catch skips that
                            // property.
                            if (prop.PropertyType.FullName != value.ToString())
                            {
                                if (string.IsNullOrEmpty(format))
                                {
                                    Write(prop.Name, value.ToString());
                                }
                                else if (prop.PropertyType == typeof(bool))
                                {
                                    // Booleans inside nested objects are written as lowercase true
                                    // or false; at the top level format is empty, so they keep the
                                    // capitalised True or False from ToString.
                                    Write(string.Format(format, prop.Name), value.ToString().ToLower());
                                }
                                else
                                {
                                    Write(string.Format(format, prop.Name), value.ToString());
                                }
                            }
                            else
                            {
                                // Builds the name pattern for the next level down. When this level
                                // is already nested, the outer pattern wraps it: name inside user
                                // becomes user[name], and city inside addr inside user becomes
                                // user[addr[city]].
                                var nestedFormat = prop.Name + "[{0}]";

                                if (!string.IsNullOrEmpty(format))
                                {
                                    nestedFormat = string.Format(format, nestedFormat);
                                }

                                WriteLines(value, nestedFormat);
                            }
                        }
                        else
                        {
                            foreach (var item in value as IEnumerable<string>)
                            {
                                if (string.IsNullOrEmpty(format))
                                {
                                    Write(prop.Name + "[]", item);
                                }
                                else
                                {
                                    Write(string.Format(format, prop.Name + "[]"), item);
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        _log.E("WriteLines|Error property name: " + prop.Name + "|Message: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.E("WriteLines|" + ex.Message);
            }
        }

        /// <returns>网络请求返回的结果。</returns>
        public string Start(object userFeedback, IEnumerable<string> imagePath, string logPath)
        {
            try
            {
                // ServicePointManager settings are process-wide, so this enables TLS 1.0, 1.1 and
                // 1.2 for every later request as well.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                       SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(ServerAPI.Instance.ServerHost + "/api/v2/tickets");
                
                wr.Headers.Clear();

                // The boundary must be fixed before the Content-Type header is built, so that the
                // header and every part separator use the same string.
                Boundary = DateTime.Now.Ticks.ToString("x");
                wr.ContentType = "multipart/form-data; boundary=" + Boundary;
                wr.Method = "POST";
                wr.Headers.Add("Authorization", ConstantValues.TokenScheme + " " + ConstantValues.TokenParameter);

                // Releases any stream left over from an earlier call on this instance before it is
                // replaced.
                if (requestStream != null)
                    requestStream.Dispose();

                requestStream = wr.GetRequestStream();

                // Body order: text fields first, then each image, then the log file, then the
                // closing boundary.
                WriteLines(userFeedback);

                foreach (var p in imagePath)
                {
                    WriteFile(p);
                }
                // A missing or unreadable file, including a null logPath, is logged inside
                // WriteFile and simply left out of the body.
                WriteFile(logPath);

                WriteBoundaryBytes(true);

                WriteCRLF();

                // The request stream must be closed before GetResponse sends the request and waits
                // for the reply.
                requestStream.Close();

                if (_test) _log.I(_formData);
                return GetResponse(wr);
            }
            catch (Exception ex)
            {
                // Any failure while building or sending, including a null imagePath, makes the
                // result null.
                _log.E("Start|" + ex.Message);
                return null;
            }
        }

        private void WriteFile(string fileName)
        {
            try
            {
                if (requestStream == null)
                    return;

                // Reads the whole file into memory and writes it as a single part.
                var bytes = File.ReadAllBytes(fileName);

                // Keeps only the text after the last backslash as the filename, so C:\logs\app.log
                // becomes app.log; a path without a backslash is used whole.
                Write(fileName.Substring(fileName.LastIndexOf('\\') + 1), bytes);
            }
            catch (Exception ex)
            {
                _log.E("WriteFile|" + ex.Message);
            }
        }

        private string GetResponse(HttpWebRequest wr)
        {
            try
            {
                // Returns the response body read as UTF-8, or null on any error.
                var response = wr.GetResponse() as HttpWebResponse;
                var responseText = new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
                _log.I("Status Code: {1} {0}", response.StatusCode, (int)response.StatusCode);
                return responseText;
            }
            catch (WebException wex)
            {
                // For an HTTP error status the WebException still carries the response, so the
                // request id header, the status code and the body are logged before returning
                // null.
                if (wex.Response != null)
                {
                    _log.E("X-Request-Id: {0}", wex.Response.Headers["X-Request-Id"]);
                    _log.E("Error Status Code : {1} {0}", ((HttpWebResponse)wex.Response).StatusCode, (int)((HttpWebResponse)wex.Response).StatusCode);
                    using (var stream = wex.Response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        _log.E("Error Response: " + reader.ReadToEnd());
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                _log.E("GetResponse|" + ex.Message);
                return null;
            }
        }
    }
}
