/*
 * Slices incoming per-client audio bytes into fixed-size chunks and hands them out one at a time
 * to a polling reader. AudioDataManager is a lazily created singleton that owns one
 * AudioDataProcess per client id and holds the chunk size, which follows the current client type.
 * AddAudio feeds bytes into a process's accumulator, pushByte cuts full chunks into a queue, and
 * GetAudio waits until a chunk is ready or the process is stopped. Stop clears both buffers and
 * ends that wait, so Start must run again before GetAudio waits for data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;
using GarroTra.Core.Model;
using GarroTra.Utilities;
using Newtonsoft.Json;
using System.Threading;
using GarroTra.Core.LocalServer;

namespace GarroTra.Core.Data
{
    public class AudioDataManager
    {
        private Log _log = new Log("AudioDataManager");

        public object LockObject = new object();
        /// <summary>
        /// Created on first read without locking; the setter can replace it, and every
        /// AudioDataProcess reads DecodeBufferLength and CurrentType through whichever instance is
        /// current.
        /// </summary>
        private static AudioDataManager _instance;

        private ClientType _currentType = ClientType.AndroidTV;
        public bool isAudioOn;

        /// <summary>
        /// Bytes per chunk queued by pushByte; zero or less stops chunking because of the loop
        /// guard there.
        /// </summary>
        public int DecodeBufferLength = 57600;

        Dictionary<string, AudioDataProcess> mDirAudioDataProcess = new Dictionary<string, AudioDataProcess>();

        private AudioDataManager()
        {
        }

        public static AudioDataManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AudioDataManager();
                }

                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        public ClientType CurrentType
        {
            get
            {
                return _currentType;
            }

            set
            {
                // Only a real change of type resets the length, so a value assigned directly to
                // DecodeBufferLength survives setting the same type again.
                if (_currentType != value)
                {
                    _currentType = value;
                    if (value == ClientType.MAC)
                    {
                        DecodeBufferLength = 28800;
                    }
                    else if (value == ClientType.Android)
                    {
                        DecodeBufferLength = 13230;
                    }
                    else if (value == ClientType.iOS)
                    {
                        DecodeBufferLength = 26460;
                    }
                    else
                    {
                        DecodeBufferLength = 57600;
                    }
                }
            }
        }

        /// <summary>
        /// get audio data class by client id 
        /// If not exit,create it 
        /// </summary>
        public AudioDataProcess GetAudioDataProcess(string clientId)
        {
            //disable audio client id, format: ScreenMirror:ClientID:Index
            if(clientId.StartsWith("ScreenMirror:"))
            {
                // For "ScreenMirror:ClientID:Index" ids no process is created here; for
                // "ScreenMirror:abc:1" the first existing key containing "abc" is returned, or
                // null if none matches.
                string[] parts = clientId.Split(':');
                string key = mDirAudioDataProcess.Keys.FirstOrDefault(o => o.Contains(parts[1]));
                if (!string.IsNullOrEmpty(key))
                    return mDirAudioDataProcess[key];
                else
                    return null;
            }
            // Check and insert happen under the dictionary's lock so two first calls with the same
            // id share one process.
            lock (mDirAudioDataProcess)
            {
                if (!mDirAudioDataProcess.Keys.Contains(clientId))
                {
                    AudioDataProcess process = new AudioDataProcess(clientId);
                    _log.I("create AudioDataProcess for: " + clientId);
                    mDirAudioDataProcess.Add(clientId, process);
                }
            }

            return mDirAudioDataProcess[clientId];
        }
    }

    public class AudioDataProcess
    {
        private Log _log = new Log("AudioDataProcess");
        public string ClientId
        {
            get; set;
        }

        /// <summary>
        /// While true, GetAudio keeps waiting for data; Stop sets it false so a waiting reader
        /// returns null.
        /// </summary>
        private bool _isMirror = true;

        Queue<Byte[]> _soundData = new Queue<byte[]>();

        List<byte> tempByteArray = new List<byte>();

        public AudioDataProcess(string clientId)
        {
            ClientId = clientId;
        }

        public void Start()
        {
            _log.I("AudioDataProcess Start()");
            _isMirror = true;
        }

        public void Stop()
        {
            _log.I("AudioDataProcess Stop()");
            lock (tempByteArray)
            {
                tempByteArray.Clear();
                _soundData.Clear();
            }
            _isMirror = false;
        }


        public void AddAudio(ScreenMirrrorDataInfo dataInfo)
        {
            try
            {
                // Null input is dropped; the next check also drops buffers whose bytes are all
                // zero, since FirstOrDefault then returns 0.
                if (dataInfo == null || dataInfo.data == null)
                {
                    return;
                }
                //check empty audio data
                if(dataInfo.data.FirstOrDefault(o=>o > 0) <= 0)
                {
                    return;
                }
                pushByte(dataInfo.data);
            }
            catch (Exception ex)
            {
                _log.E($"AddAudio exception:{ex}");
            }
        }

        public byte[] GetAudio()
        {
            try
            {
                Byte[] tempData = null;

                // Polls every 5 ms until a chunk arrives or Stop clears _isMirror; the count is
                // checked outside the lock and the dequeue happens inside it.
                while (tempData == null && _isMirror)
                {
                    if (_soundData.Count >= 1)
                    {
                        lock (tempByteArray)
                        {
                            tempData = _soundData.Dequeue();
                            // If 20 or more chunks still wait after one is taken, they are treated
                            // as outdated and discarded; the taken chunk is still returned.
                            if (_soundData.Count >= 20)
                            {
                                _log.W("****throw outdate audios");
                                _soundData.Clear();
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(5);
                    }
                }
                return tempData;
            }
            catch (Exception ex)
            {
                _log.E($"GetAudio exception:{ex}");

            }
            return null;
        }

        /// <summary>
        /// Appends bytes and moves every full chunk to the queue, keeping the remainder for the
        /// next call; with Android's 13230, 30000 accumulated bytes give two chunks and leave 3540.
        /// </summary>
        private void pushByte(byte[] data)
        {
            try
            {
                if (_soundData == null)
                    return;
                lock (tempByteArray)
                {
                    
                    tempByteArray.AddRange(data);

                    // The length is reread from the singleton on each pass, so a type change
                    // applies at the next chunk.
                    while (tempByteArray.Count >= AudioDataManager.Instance.DecodeBufferLength &&
                        AudioDataManager.Instance.DecodeBufferLength > 0)
                    {
                        byte[] temp = tempByteArray.Take(AudioDataManager.Instance.DecodeBufferLength).ToArray();
                        if (AudioDataManager.Instance.CurrentType == ClientType.iOS)
                        {
                            byte[] newData = reverse(temp.ToList());
                            _soundData.Enqueue(newData);
                        }
                        else
                        {
                            _soundData.Enqueue(temp);
                        }

                        tempByteArray.RemoveRange(0, AudioDataManager.Instance.DecodeBufferLength);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure discards the partly filled accumulator, so chunking restarts from the
                // next incoming bytes.
                tempByteArray.Clear();
                _log.E($"pushByte exception:{ex}");
            }
        }

        /// <summary>
        /// Reverses each 4-byte group, e.g. 01 02 03 04 05 06 07 08 becomes 04 03 02 01 08 07 06
        /// 05; it empties the list it is given.
        /// </summary>
        private byte[] reverse(List<byte> data)
        {
            List<byte> newByte = new List<byte>();
            try
            {
                while (data.Count > 0)
                {
                    byte[] temp = data.Take(4).ToArray();
                    Array.Reverse(temp);
                    newByte.AddRange(temp);
                    data.RemoveRange(0, 4);
                }
            }
            catch (Exception ex)
            {
                _log.E($"reverse exception:{ex}");
            }
            return newByte.ToArray();
        }
    }
}
