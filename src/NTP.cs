/*
 * Fetches UTC time from an NTP server on a background thread and returns it through callbacks.
 * UpdateTime queues a callback under a lock and releases a semaphore. Once per release, the worker
 * dequeues one callback, sends a 48-byte client request over UDP to port 123 and reads the
 * server's transmit time. The result, or DateTimeExtensions.GetInvalid() on failure, reaches the
 * callback through Dispatch.Instance's queue, not on the worker thread. Dispose stops the thread
 * and frees the GC handle.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System.Threading;

public class NTP
{
    /// <summary>
    /// Mirrors the 48-byte NTP packet, four single-byte header fields then eleven 32-bit words,
    /// marshalled in declaration order, so fields must not be reordered or resized.
    /// </summary>
    [Serializable] private struct NTPData
    {
        public byte liVnMode;
        public byte stratum;
        public byte poll;
        public byte precision;
        public uint rootDelay;
        public uint rootDispersion;
        public uint referenceId;
        public uint referenceTimestampSeconds;
        public uint referenceTimestampFractions;
        public uint originateTimestampSeconds;
        public uint originateTimestampFractions;
        public uint receiveTimestampSeconds;
        public uint receiveTimestampFractions;
        public uint transmitTimestampSeconds;
        public uint transmitTimestampFractions;
    };

    private class NTPInternal
    {
        private UdpClient         m_Client;
        private Thread            m_Thread;
        private Semaphore         m_Semaphore;
        private Queue<Action<DateTime>>   m_Queue;
        private object            m_QueueLock;
        private volatile bool     m_ThreadRunning;

        public NTPInternal()
        {
            m_Client = new UdpClient();

            m_Thread = new Thread(ThreadEntry);
            // Starts at zero, so the worker blocks until the first release; each UpdateTime call
            // and the one release in Dispose add one, up to 65536 outstanding.
            m_Semaphore = new Semaphore(0, 65536);
            m_Queue = new Queue<Action<DateTime>>();
            m_QueueLock = new object();

            m_ThreadRunning = true;
            m_Thread.Start(this);
        }

        public void Dispose()
        {
            // Cleared before the release so the worker, once woken, sees it and breaks instead of
            // serving a request.
            m_ThreadRunning = false;
            // We have to unblock the thread
            m_Semaphore.Release();
            // Close comes before Join, so a worker blocked in Receive is woken and can leave its
            // loop; the client it makes after that error is closed once it has left.
            m_Client.Close();
            m_Thread.Join();
            m_Client.Close();
        }

        public void UpdateTime(Action<DateTime> cb)
        {
            lock (m_QueueLock)
            {
                m_Queue.Enqueue(cb);
            }
            m_Semaphore.Release();
        }

        void Log(string s)
        {
            if (Dispatch.Instance != null)
            {
                Dispatch.Instance.Enqueue(() =>
                {
                    Debug.Log(s);
                });
            }
        }

        static void ThreadEntry(object data)
        {
            var _this = (NTPInternal) data;
            IPAddress iPAddress = new IPAddress(new byte[]{0,0,0,0});
            try
            {
                var hostEntry = Dns.Resolve("time.google.com");
                // Resolved once, at thread start. Takes the first IPv4 address; if none is IPv4,
                // the loop ends on the last address in the list, and if resolution throws, the
                // initial address is kept.
                for (int i=0, n=hostEntry.AddressList.Length ; i!=n; ++i)
                {
                    iPAddress = hostEntry.AddressList[i];
                    if (iPAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                _this.Log(e.ToString());
            }
            int size = Marshal.SizeOf(typeof(NTPData));
            var packet = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);

            while (_this.m_ThreadRunning)
            {
                _this.m_Semaphore.WaitOne();
                if (!_this.m_ThreadRunning)
                {
                    break;
                }

                Action<DateTime> cb;
                lock(_this.m_QueueLock)
                {
                    // More releases than queued callbacks leave the queue empty here; continue
                    // returns to the loop check and waits again.
                    if (_this.m_Queue.Count == 0)
                    {
                        continue;
                    }
                    cb = _this.m_Queue.Dequeue();
                }

                // Declared per request, so each dispatched closure below captures its own cb and
                // result.
                var retVal = DateTimeExtensions.GetInvalid();

                int retryCount = 0;
                bool retry;

                do
                {
                    retry = false;

                    try
                    {
                        NTPData ntpData=new NTPData();
                        // 0x1B sets leap indicator 0, version 3 and mode 3 (client) in the first
                        // byte; every other field is sent as zero.
                        ntpData.liVnMode = 0x1B;

                        Marshal.StructureToPtr(ntpData, ptr, true);
                        Marshal.Copy(ptr, packet, 0, size);

                        var sender = new IPEndPoint(iPAddress, 123);

                        _this.m_Client.Client.ReceiveTimeout = 5000;
                        _this.m_Client.Send(packet, size, sender);

                        var recvpacket = _this.m_Client.Receive(ref sender);

                        Marshal.Copy(recvpacket, 0, ptr, size);
                        ntpData = (NTPData)Marshal.PtrToStructure(ptr, ntpData.GetType());

                        // Only the seconds word is used, so the result has whole-second precision.
                        // Bytes are swapped via int and cast back to uint, keeping values above
                        // int.MaxValue: 3,900,000,000, negative as an int, is restored before
                        // adding to 1 January 1900 UTC.
                        var intPart = (uint) IPAddress.NetworkToHostOrder((int) ntpData.transmitTimestampSeconds);
                        var start = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                        retVal = start.AddSeconds(intPart);
                    }
                    catch (SocketException e)
                    {
                        _this.Log(" ==== NTP Exception ==== ");
                        _this.Log(e.ToString());
                        _this.Log(" ======================= ");
                        try
                        {
                            _this.m_Client.Close();
                        }
                        catch (Exception) {}
                        _this.m_Client = new UdpClient();
                        // Post-increment means only the first socket failure of a request retries;
                        // a second one leaves retVal at the invalid value.
                        if (retryCount++ == 0 && _this.m_ThreadRunning)
                        {
                            _this.Log("Retry!");
                            retry = true;
                        }

                    }
                    catch (Exception e)
                    {                   
                        _this.Log(" ==== NTP Exception ==== ");
                        _this.Log(e.ToString());
                        _this.Log(" ======================= ");
                    }
                }
                while (retry);

                // With no Dispatch.Instance this request's callback is never invoked.
                if (Dispatch.Instance != null)
                {
                    Dispatch.Instance.Enqueue(() =>
                    {
                        cb(retVal);
                    });
                }
            }
            Marshal.FreeHGlobal(ptr);
        }

    }

    private System.Runtime.InteropServices.GCHandle m_NTPHandle;
    private NTPInternal m_NTP;

    public NTP()
    {
        m_NTP = new NTPInternal();
        // A normal GC handle keeps the internal object reachable until Dispose frees it.
        m_NTPHandle = System.Runtime.InteropServices.GCHandle.Alloc(m_NTP);
    }

    public void Dispose()
    {
        m_NTP.Dispose();
        m_NTPHandle.Free();
    }

    public void UpdateTime(Action<DateTime> cb)
    {
        m_NTP.UpdateTime(cb);
    }
}
