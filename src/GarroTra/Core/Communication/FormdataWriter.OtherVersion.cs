/*
 * Builds a multipart/form-data POST by hand and sends it to the configured web server. Start
 * creates the HttpWebRequest, sets the boundary and Authorization header, and opens requestStream.
 * It then has WriteLines write each public property of the feedback object as a text part and
 * WriteFile write each image and the log file as an attachment part, before closing with the final
 * boundary and reading the reply in GetResponse. Every write helper appends to the shared
 * requestStream, so Start must open the stream before any of them runs. When _test is true, each
 * helper also appends the same text to _formData, which Start logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarroTra.Utilities;
using System.Text;
using System.Reflection;
using System.Net;
using System.Collections;
using System.Net.Http;
using System.Net.Http.Headers;

namespace GarroTra.Core.Communication
{
    /// <summary>
    /// Instance creates one writer lazily, and each Start call reuses its requestStream and
    /// _boundary fields instead of holding them per request.
    /// </summary>
    class FormdataWriter
    {
        private static FormdataWriter _instance;
        /// <summary>
        /// Header fragments shared by both part headers: text fields get _contentType followed by
        /// _charset, file parts get _contentType alone.
        /// </summary>
        private string _contentType = "Content-Type: text/plain;";
        private string _charset = "charset=utf-8";
        private string _contentDisposition = "Content-Disposition: form-data;";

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

        private Log _log = new Log("FormdataWriter");

        /// <summary>
        /// The getter appends the current tick count in hex while the value still ends in five
        /// dashes. For example "------" becomes "------8d9f3a..." on first read, and later reads
        /// return that same string.
        /// </summary>
        private string _boundary = "------";
        public string Boundary
        {
            get
            {
                if (_boundary.EndsWith("-----"))
                {
                    _boundary = _boundary + (DateTime.Now.Ticks).ToString("x");
                }
                return _boundary;
            }
            set
            {
                // Keeps everything up to and including the last dash and replaces the rest. For
                // example "------" set to "abc" gives "------abc", and "------8d9f" set to "ff"
                // gives "------ff".
                _boundary = _boundary.Substring(0, _boundary.LastIndexOf('-') + 1) + value;
            }
        }

        /// <summary>
        /// When true, every byte written to the request is also accumulated as text in _formData so
        /// the whole body can be logged after sending.
        /// </summary>
        private bool _test = false;
        private string _formData = null;

        private Stream requestStream = null;

        private void WriteCRLF()
        {
            var encoder = System.Text.Encoding.UTF8;
            Byte[] bytes = encoder.GetBytes("\r\n");
            requestStream.Write(bytes, 0, bytes.Length);
            if (_test)
            {
                _formData = _formData + "\r\n";
            }
        }

        private void WriteBoundaryBytes(bool isFinalBoundary = false)
        {
            // A part opener is "--" + Boundary + CRLF. The closing form "--" + Boundary + "--" has
            // no CRLF here, so Start adds one with WriteCRLF.
            string boundaryHeader = isFinalBoundary ? "--" + Boundary + "--" : "--" + Boundary + "\r\n";

            var encoder = System.Text.Encoding.UTF8;
            Byte[] bytes = encoder.GetBytes(boundaryHeader);
            requestStream.Write(bytes, 0, bytes.Length);

            if (_test)
            {
                _formData = _formData + boundaryHeader;
            }
        }

        private void WriteContentDispositionFormDataHeader(string name)
        {
            // Produces "Content-Type: text/plain; charset=utf-8", then "Content-Disposition:
            // form-data; name=\"x\"", then a blank line, after which the field value follows
            // directly.
            string formitem = _contentType + " " + _charset + "\r\n" + _contentDisposition + " name=\"" + name + "\"\r\n\r\n";
            var encoder = System.Text.Encoding.UTF8;

            Byte[] bytes = encoder.GetBytes(formitem);
            requestStream.Write(bytes, 0, bytes.Length);

            if (_test)
            {
                _formData = _formData + formitem;
            }
        }
        private void WriteContentDispositionFileHeader(string fileName)
        {
            // Every file part uses the fixed field name attachments[] with the file name as
            // filename. Its Content-Type line is "text/plain;" without a charset.
            string formitem = _contentDisposition
                + " name=\"attachments[]\"; filename=\"" + fileName + "\"\r\n"
                + _contentType + "\r\n\r\n";
            var encoder = System.Text.Encoding.UTF8;
            Byte[] bytes = encoder.GetBytes(formitem);

            requestStream.Write(bytes, 0, bytes.Length);

            if (_test)
            {
                _formData = _formData + formitem;
            }
        }

        private void WriteString(string data)
        {
            var encoder = System.Text.Encoding.UTF8;
            Byte[] bytes = encoder.GetBytes(data);

            requestStream.Write(bytes, 0, bytes.Length);

            if (_test)
            {
                _formData = _formData + data;
            }
        }

        /// <summary>
        /// One text part is written as: opening boundary, header, value, then CRLF so the next
        /// boundary starts on its own line.
        /// </summary>
        private void Write(string name, string value)
        {
            WriteBoundaryBytes();
            WriteContentDispositionFormDataHeader(name);
            WriteString(value);
            WriteCRLF();
        }

        /// <summary>
        /// Here name is the file name shown in the part header, and data is written raw with no
        /// encoding.
        /// </summary>
        private void Write(string name, Byte[] data)
        {
            WriteBoundaryBytes();
            WriteContentDispositionFileHeader(name);
            requestStream.Write(data, 0, data.Length);
            if (_test)
            {
                _formData = _formData + Encoding.UTF8.GetString(data);
            }
            WriteCRLF();
        }

        /// <summary>
        /// Walks obj's public properties by reflection. format is either null for top-level names
        /// or a pattern with one {0} that wraps each property name for nested objects.
        /// </summary>
        private void WriteLines(object obj, string format = null)
        {
            try
            {
                foreach (PropertyInfo property in obj.GetType().GetProperties())
                {
                    try
                    {
                        object propertyValue = property.GetValue(obj);
                        // A string property is IEnumerable<char>, not IEnumerable<string>, so it
                        // takes this scalar path. Only string sequences reach the list branch.
                        if (!(propertyValue is IEnumerable<string>))
                        {
                            // If ToString returns the type's full name, the value is treated as a
                            // nested object and recursed into rather than written as text.
                            if (property.PropertyType.FullName != propertyValue.ToString())
                            {
                                if (string.IsNullOrEmpty(format))
                                {
                                    Write(property.Name, propertyValue.ToString());
                                }
                                else if (property.PropertyType == typeof(bool))
                                {
                                    // A bool is lower-cased only when nested, so "True" becomes
                                    // "true". At top level, where format is empty, it is written
                                    // as "True" or "False".
                                    Write(string.Format(format, property.Name), propertyValue.ToString().ToLower());
                                }
                                else
                                {
                                    Write(string.Format(format, property.Name), propertyValue.ToString());
                                }
                            }
                            else
                            {
                                // Nesting example: with outer format "A[{0}]" and property B,
                                // suffixTitle becomes "A[B[{0}]]", so a child property C is sent
                                // as "A[B[C]]".
                                var suffixTitle = property.Name + "[{0}]";
                                if (!string.IsNullOrEmpty(format))
                                {
                                    suffixTitle = string.Format(format, suffixTitle);
                                }
                                WriteLines(propertyValue, suffixTitle);
                            }
                        }
                        else
                        {
                            // Each item becomes its own part under the same repeated name ending
                            // in "[]", for example "Tags[]" once per tag. An empty sequence writes
                            // nothing.
                            foreach (string item in (propertyValue as IEnumerable<string>))
                            {
                                if (string.IsNullOrEmpty(format))
                                {
                                    Write(property.Name + "[]", item);
                                }
                                else
                                {
                                    Write(string.Format(format, property.Name + "[]"), item);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A null property value throws on ToString, so it lands here. That
                        // property is logged and skipped, and the loop continues with the next
                        // one.
                        _log.E("WriteLines|Error property name: " + property.Name + "|Message: " + ex.Message);
                    }
                }
            }
            catch (Exception exx)
            {
                _log.E("WriteLines|" + exx.Message);
            }
        }

        /// <summary>
        /// Returns the server's response body, or null if building, sending or reading the request
        /// throws anything.
        /// </summary>
        public string Start(object userFeedback, IEnumerable<string> imagePath, string logPath)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                HttpWebRequest wr = (HttpWebRequest)System.Net.WebRequest.Create(ConstantValues.WebServer + "/api/v2/tickets");
                wr.Headers.Clear();
                // The same Boundary value is used in the Content-Type header and in every boundary
                // line written afterwards, which the receiving side needs in order to split the
                // parts.
                Boundary = (DateTime.Now.Ticks).ToString("x");
                wr.ContentType = "multipart/form-data; boundary=" + Boundary;
                wr.Method = "POST";
                wr.Headers.Add("Authorization", ConstantValues.TokenScheme + " " + ConstantValues.TokenParameter);

                // A stream left from an earlier call is disposed before a new one is opened on
                // this request.
                if (requestStream != null)
                {
                    requestStream.Dispose();
                }
                requestStream = wr.GetRequestStream();

                // Text fields come first, then images, then the log file. A null imagePath throws
                // here, and the exception is caught below.
                WriteLines(userFeedback);

                foreach (string item in imagePath)
                {
                    WriteFile(item);
                }

                WriteFile(logPath);

                WriteBoundaryBytes(true);

                WriteCRLF();

                // The body stream is closed before GetResponse, which sends the request and waits
                // for the reply.
                requestStream.Close();

                if (_test)
                {
                    _log.I(_formData);
                }
                return GetResponse(wr);
            }
            catch (Exception ex)
            {
                _log.E("Start|" + ex.Message);
                return null;
            }
        }

        private void WriteFile(string fileName)
        {

            try
            {
                if (requestStream == null)
                {
                    return;
                }
                var bitmap = File.ReadAllBytes(fileName);
                // Only the part after the last backslash is sent as the file name, so
                // "C:\logs\app.txt" becomes "app.txt". An unreadable file is logged and skipped.
                Write(fileName.Substring(fileName.LastIndexOf('\\') + 1), bitmap);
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
                HttpWebResponse hr = wr.GetResponse() as HttpWebResponse;
                var sr = new System.IO.StreamReader(hr.GetResponseStream(), System.Text.Encoding.UTF8);
                var responseMsg = sr.ReadToEnd();
                // Arguments are swapped by position, so the log shows the number first, for
                // example "Status Code: 200 OK".
                _log.I("Status Code: {1} {0}", hr.StatusCode, (int)(hr.StatusCode));
                return responseMsg;
            }
            catch (System.Net.WebException ex)
            {
                if (ex.Response != null)
                {
                    // For an HTTP error status, the X-Request-Id header, the status and the error
                    // body are logged before null is returned.
                    _log.E("X-Request-Id: {0}", ex.Response.Headers["X-Request-Id"]);
                    _log.E("Error Status Code : {1} {0}", ((System.Net.HttpWebResponse)(ex.Response)).StatusCode, (int)((System.Net.HttpWebResponse)(ex.Response)).StatusCode);
                    using (Stream stream = ex.Response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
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
