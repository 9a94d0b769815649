/*
 * Keeps a TCP connection open to a device at an IPv4 address taken from its device info, using a
 * background thread that is started in the constructor and polls about every 100 ms. On each pass
 * the thread sends one queued packet, then acts on the status. When disconnected it reconnects at
 * most every 10 s unless the caller disconnected. When connected it reads available bytes as ASCII
 * and hands them to DataReceive, and it closes after a receive silence longer than
 * TimeReceiveLimit. Connect starts an asynchronous attempt whose callback, ConnectFinished, sets
 * the status under the queue lock. CloseConnection tears the client down and reports the change,
 * and subclasses supply the port, the limit and the hooks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;
using System.Text;

namespace alroVel.Device.IP
{
    public class dravivioDeviceIP : dravivioDevice, IDisposable
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        /// <summary>
        /// Shared by the worker thread, the connect callback and callers of Connect and Disconnect,
        /// and it picks the branch ThreadOperation takes on each pass.
        /// </summary>
        private dravivioDeviceConnectionStatus status = dravivioDeviceConnectionStatus.Disconnected;
        
        private TcpClient client;
        /// <summary>
        /// Handle of the pending BeginConnect, which CloseConnection passes to EndConnect; it is
        /// null when no attempt was started, for example when the address failed to parse.
        /// </summary>
        private IAsyncResult clientAsyncResult;
        /// <summary>
        /// Re-entry guard for CloseConnection, which can run on the worker thread and on the caller
        /// of Disconnect.
        /// </summary>
        private volatile bool closing;
        /// <summary>
        /// Stays null until InitIPAddress parses a valid address; while it is null, Connect stops
        /// after switching to Connecting.
        /// </summary>
        private IPEndPoint adress;


        private System.Threading.Thread thCom;
        private bool disposed = false;

        /// <summary>
        /// Starting at MinValue makes the first Disconnected pass of the worker thread connect at
        /// once, with no 10 s wait.
        /// </summary>
        private DateTime lastConnectAttemp = DateTime.MinValue;
        private DateTime lastDataInput = DateTime.MinValue;
        /// <summary>
        /// Set by Disconnect and cleared by Connect; while it is true the worker thread does not
        /// reconnect on its own.
        /// </summary>
        private bool manualDisconnected;

        /// <summary>
        /// FIFO of outgoing packets, which is also the lock shared by the sending step, WriteData
        /// and ConnectFinished; it is cleared when a connect attempt finishes, so anything queued
        /// while disconnected is dropped.
        /// </summary>
        private List<byte[]> dataToSend = new List<byte[]>();

        private bool connectingFinished = false;
        /// <summary>
        /// Count consecutive failures; the third send or loop failure in a row closes the
        /// connection, and both reset in CloseConnection.
        /// </summary>
        private int errSendCounter = 0;
        private int errReceiveCounter = 0;

        /// <summary>
        /// The thread starts before any caller acts, and because lastConnectAttemp is MinValue and
        /// manualDisconnected is false, its first pass connects on its own.
        /// </summary>
        public dravivioDeviceIP(dravivioDeviceIPInfo info)
        {
            devInfo = info;
            InitIPAddress();

            thCom = new System.Threading.Thread(ThreadOperation);
            thCom.IsBackground = true;
            thCom.Start();
        }

        public override dravivioDeviceMainType MainType
        {
            get { return dravivioDeviceMainType.COM; }
        }

        /// <summary>
        /// Seconds without incoming data before the connection is closed; the default is 10.
        /// </summary>
        protected virtual int TimeReceiveLimit
        {
            get
            {
                return 10;
            }
        }

        virtual protected int GetPort()
        {
            return 0;
        }

        private void InitIPAddress()
        {
            dravivioDeviceIPInfo devIP = devInfo as dravivioDeviceIPInfo;
            if (devIP == null)
            {
                return;
            }
            byte[] ipv4 = new byte[4];

            string[] splitedAddress = devIP.IPAddress.Split('.');
            if (splitedAddress.Length != ipv4.Length)
                return;
            bool parseOk = true;

            //Try parsing of IpAddress
            for (int i = 0; i < 4; i++)
            {
                byte b = 0;
                if (!byte.TryParse(splitedAddress[i], out b))
                {
                    parseOk = false;
                    break;
                }
                ipv4[i] = b;
            }
            if (!parseOk)
                return;

            adress = new IPEndPoint(new IPAddress(ipv4), GetPort());
        }

        /// <summary>
        /// Acts only from Disconnected, and each attempt gets a fresh TcpClient with 50 ms send and
        /// receive timeouts.
        /// </summary>
        public override void Connect()
        {
            base.Connect();
            if (status != dravivioDeviceConnectionStatus.Disconnected)
                return;

            manualDisconnected = false;

            clientAsyncResult = null;
            client = new TcpClient();

            client.SendTimeout = 50;
            client.ReceiveTimeout = 50;

            // The 10 s retry gap in ThreadOperation is measured from this moment, so a failed
            // attempt is retried about 10 s later.
            lastConnectAttemp = DateTime.Now;

            connectingFinished = false;

            status = dravivioDeviceConnectionStatus.Connecting;
            CallEvent(_ConnectionStatusChanged,this);

            OnPropertyChanged(() => ConnectionStatus);

            // The address is parsed again here, so a change to the info's IPAddress since
            // construction takes effect on the next attempt.
            InitIPAddress();
            if (adress == null)
                return;
            clientAsyncResult = client.BeginConnect(adress.Address, adress.Port, new AsyncCallback(ConnectFinished), null);
        }

        public override string ToString()
        {
            return devInfo.ToString();
        }

        public override dravivioDeviceConnectionStatus ConnectionStatus
        {
            get { return status; }
        }

        /// <summary>
        /// Runs as the BeginConnect callback on another thread and holds the queue lock so it
        /// cannot interleave with a send; a null client counts as a failed connect.
        /// </summary>
        private void ConnectFinished(IAsyncResult res)
        {
            lock (dataToSend)
            {
                connectingFinished = true;
                dataToSend.Clear();
                bool ok = client?.Connected ?? false;
                status = ok ? dravivioDeviceConnectionStatus.Connected : dravivioDeviceConnectionStatus.Disconnected;

                CallEvent(_ConnectionStatusChanged,this);

                OnPropertyChanged(() => ConnectionStatus);
                if (ok)
                    DeviceConnected();
            }
        }

        /// <summary>
        /// Hook called from CloseConnection while the client is still open, just before it is
        /// closed.
        /// </summary>
        virtual protected void CloseConnectionWithDevice()
        {
        }

        /// <summary>
        /// Resets the error counters, ends a pending attempt or closes an open client, then moves
        /// to Disconnected; DeviceDisconnected runs only if the previous status was Connected.
        /// </summary>
        private void CloseConnection()
        {
            if (closing)
            {
                return;
            }

            closing = true;

            errSendCounter = 0;
            errReceiveCounter = 0;

            if (status == dravivioDeviceConnectionStatus.Connecting)
            {
                try
                {
                    // EndConnect on an unfinished attempt blocks until it completes; a socket
                    // failure here is logged only as a warning.
                    if (clientAsyncResult != null)
                        client.EndConnect(clientAsyncResult);
                }
                catch (SocketException sockEx)
                {
                    log.Warn(String.Format("Canceling IP device connecting attempt finished with: {0}", sockEx.Message));
                }
                catch (Exception ex)
                {
                    log.Error("Error canceling IP device connecting attempt", ex);
                }
                finally
                {
                    clientAsyncResult = null;
                    client = null;
                }
            }

            if (status == dravivioDeviceConnectionStatus.Connected)
            {
                try
                {
                    CloseConnectionWithDevice();

                    client.Close();
                }
                catch (Exception ex)
                {
                    log.Error("Error closing IP device connection", ex);
                }
                finally
                {
                    clientAsyncResult = null;
                    client = null;
                }
            }

            if (status != dravivioDeviceConnectionStatus.Disconnected)
            {
                var lastStatus = status;
                status = dravivioDeviceConnectionStatus.Disconnected;
                CallEvent(_ConnectionStatusChanged,this);

                OnPropertyChanged(() => ConnectionStatus);

                if (lastStatus == dravivioDeviceConnectionStatus.Connected)
                    DeviceDisconnected();
            }

            closing = false;
        }

        /// <summary>
        /// Only queues the bytes, and the worker thread sends one packet per pass; Encoding.ASCII
        /// turns any non-ASCII character into '?'.
        /// </summary>
        public void WriteData(String data)
        {
            lock (dataToSend)
                dataToSend.Add(Encoding.ASCII.GetBytes(data));
        }

        /// <summary>
        /// Runs with the queue lock held and sends only the head packet. If the client is not
        /// connected, the packet stays queued and the counter resets. After an exception the packet
        /// also stays queued for the next pass, and the third failure in a row closes the
        /// connection.
        /// </summary>
        private void SendData()
        {
            try
            {
                if (client != null && client.Connected)
                {
                    client.GetStream().Write(dataToSend[0], 0, dataToSend[0].Length);

                    dataToSend.RemoveAt(0);
                }
                errSendCounter = 0;
            }
            catch (Exception ex)
            {
                log.Error("Error sendig data on IP device", ex);

                errSendCounter++;
                if (errSendCounter >= 3)
                    CloseConnection();
            }
        }

        /// <summary>
        /// The array itself is queued, not a copy, so the caller should not change it until it has
        /// been sent.
        /// </summary>
        protected void WriteData(byte[] data)
        {
            lock (dataToSend)
                dataToSend.Add(data);
        }

        /// <summary>
        /// Only sets a flag, and the worker thread closes the connection and exits on its next
        /// pass, within about 100 ms; it does not wait for that.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }

        /// <summary>
        /// Marking the disconnect as manual stops the worker thread from reconnecting until Connect
        /// is called again.
        /// </summary>
        public override void Disconnect()
        {
            manualDisconnected = true;
            CloseConnection();
        }

        /// <summary>
        /// Called on the worker thread with whatever bytes were available in one read, so one
        /// device message may arrive split or merged with others.
        /// </summary>
        virtual protected void DataReceive(string data)
        {
        }

        virtual protected void DeviceConnected()
        {
        }

        virtual protected void DeviceDisconnected()
        {
        }

        /// <summary>
        /// Called on the worker thread on each Connected pass, about every 100 ms, after the read
        /// or timeout check.
        /// </summary>
        virtual protected void DoRoutine()
        {

        }

        private void ThreadOperation()
        {
            while (true)
            {
                if (disposed)
                {
                    CloseConnection();
                    return;
                }

                try
                {
                    // Holding the lock keeps WriteData and ConnectFinished from changing the queue
                    // while its head is sent.
                    lock (dataToSend)
                    {
                        if (dataToSend.Count > 0)
                            SendData();
                    }

                    switch (status)
                    {
                        case dravivioDeviceConnectionStatus.Connecting:
                            {
                                if (connectingFinished)
                                {
                                    if (client.Connected)
                                    {
                                        status = dravivioDeviceConnectionStatus.Connected;
                                        lastDataInput = DateTime.Now;
                                        DeviceConnected();
                                    }
                                    else
                                    {
                                        status = dravivioDeviceConnectionStatus.Disconnected;
                                    }
                                    CallEvent(_ConnectionStatusChanged,this);
                                }
                            }
                            break;

                        case dravivioDeviceConnectionStatus.Disconnected:
                            {
                                TimeSpan span = DateTime.Now.Subtract(lastConnectAttemp);

                                //wait with connect at 10s
                                if (span.TotalSeconds > 10 || span.TotalSeconds < 0)
                                {
                                    if (!manualDisconnected)
                                        Connect();
                                }
                            }
                            break;

                        case dravivioDeviceConnectionStatus.Connected:

                            if (client.Connected)
                            {
                                if (client.Available > 0)
                                {
                                    lastDataInput = DateTime.Now;
                                    // The buffer is sized to the bytes already waiting, so the
                                    // read does not wait for more.
                                    byte[] data = new byte[client.Available];
                                    client.GetStream().Read(data, 0, data.Length);
                                    DataReceive(Encoding.ASCII.GetString(data));
                                    errReceiveCounter = 0;
                                }
                                else
                                {
                                    TimeSpan span = DateTime.Now.Subtract(lastDataInput);
                                    // With the default limit of 10, a silence of 15 s closes the
                                    // connection. A gap over 20 s, or a negative one, resets the
                                    // timestamp instead, so a stalled thread or clock change does
                                    // not end the connection.
                                    if (span.TotalSeconds < 0 || span.TotalSeconds > TimeReceiveLimit * 2)
                                        lastDataInput = DateTime.Now;
                                    else if (span.TotalSeconds > TimeReceiveLimit)
                                        CloseConnection();
                                }
                               DoRoutine();
                            }
                            else
                            {
                                CloseConnection();
                            }

                            break;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error during IP device communication", ex);

                    // Only a successful read resets this counter, so three failing passes without
                    // a read in between close the connection.
                    errReceiveCounter++;
                    if (errReceiveCounter >= 3)
                        CloseConnection();
                }
                // This sleep sets the pace of sending, reading and the timeout checks.
                System.Threading.Thread.Sleep(100);
            }
        }

    }


}
