using GalneRa.Recover.Classes;
using SimpleTCPGB;
using System;

namespace GalneRa.Recover.Services
{
    // Connection service for KeyboxService
    public class KeyboxConnector : IDisposable
    {
        private SimpleTcpClient client;
        public delegate void RecvData(int iReturn, int controller, int iLockStatus, int iUsedStatus);
        public event RecvData RecieveStatusEvent;

        /// <summary>
        /// Frame bytes. A command goes out as STX, address, task, ETX, checksum, and a reply
        /// carries its address at index 1 and its type at index 2.
        /// </summary>
        private byte STX = 2;
        private byte ETX = 3;
        private byte GetStatusCode = 48;
        private byte OpenCode = 49;
        private byte StatusResponse = 53;
        private byte BoardErrorResponse = 54;

        //Cluster adresses in connection
        private byte[] CUAdressList = new byte[] { 0, 16, 32, 48, 64, 80, 96, 112 };
        
        /// <summary>
        /// Constructor, sets up the TCP client
        /// </summary>
        public KeyboxConnector()
        {
            client = new SimpleTcpClient();
            client.StringEncoder = System.Text.Encoding.UTF8;
            client.DataReceived += Client_DataRecieved;
            client.DelimiterDataReceived += Client_DelimiterDataRecieved;
        }

        // Recieves responses from the Flexbox, currently unused.
        private void Client_DelimiterDataRecieved(object sender, SimpleTCPGB.Message e)
        {
        }

        // Recieves raw responses and calls the apropriate callback method
        private void Client_DataRecieved(object sender, SimpleTCPGB.Message e)
        {
            // validateChecksum runs first and returns false for null or short input, so the length
            // test and the log below never index a null array. Index 2 is the reply type.
            if (validateChecksum(e.Data) && e.Data.Length > 2)
            {
                if (e.Data[2] == StatusResponse)
                {
                    // A status reply needs indexes 3 and 4, so at least 5 bytes.
                    if (e.Data.Length <= 4)
                    {
                        DebugLog.Log("Status response too short: " + String.Join("-", e.Data), "KeyboxConnector.Client_DataRecieved");
                        return;
                    }

                    int iLockStatus = e.Data[3];
                    int iUsedStatus = e.Data[4];
                    // Controller 0 means the address is not one of the eight in CUAdressList.
                    int controller = AddressToController(e.Data[1]);

                    if (controller == 0)
                    {
                        DebugLog.Log("Status response from unknown address: " + e.Data[1].ToString(), "KeyboxConnector.Client_DataRecieved");
                        return;
                    }

                    // This connector always reports success.
                    RecieveStatusEvent(KeyboxService.KeyboxStatus_Success, controller, iLockStatus, iUsedStatus);
                }
                else if (e.Data[2] == BoardErrorResponse)
                {
                    // The logged value is the controller number 1-8, or 0 for an unknown address,
                    // not the raw address byte.
                    int error = AddressToController(e.Data[1]);
                    LogHandler.Instance.Log(new Exception("Board error address: " + error.ToString()), "KeyboxConnector.Client_DataRecieved");
                    DebugLog.Log("Board error address: " + error.ToString(), "KeyboxConnector.Client_DataRecieved");
                }
                else
                {
                    LogHandler.Instance.Log(new Exception("Unknown event recieved"), "KeyboxConnector.Client_DataRecieved");
                    DebugLog.Log("Unknown event recieved", "KeyboxConnector.Client_DataRecieved");
                }
            }
            else
            {
                DebugLog.Log("Checksum failed: " + String.Join("-", e.Data ?? new byte[0]), "KeyboxConnector.Client_DataRecieved");
            }
        }

        /// <summary>
        /// Validates input checksums
        /// </summary>
        /// <param name="input">the full message</param>
        /// <returns>true if checksum was valid</returns>
        private bool validateChecksum (byte[] input)
        {
            if (input == null || input.Length < 2)
            {
                return false;
            }

            // The last byte must equal the sum of all earlier bytes modulo 256, for example
            // 2+16+48+3 = 69.
            int checksum = input[input.Length - 1];
            int calculatedChecksum = 0;

            for (int i = 0; i < input.Length - 1; i++)
            {
                calculatedChecksum += input[i];
            }

            // For a non-negative sum this loop gives the same result as calculatedChecksum % 256.
            while (calculatedChecksum >= 256)
            {
                calculatedChecksum -= 256;
            }

            return calculatedChecksum == checksum;
        }

        /// <summary>
        /// Opens a connection with the Flexbox
        /// </summary>
        /// <param name="ipAddress">Ip address to the flexbox</param>
        /// <param name="port">port in flexbox</param>
        /// <returns>0 if connection was successfully established</returns>
        public int OpenComm(string ipAddress, int port)
        {
            return client.Connect(ipAddress, port);
        }

        /// <summary>
        /// Closes the connection with the flexbox
        /// </summary>
        /// <returns>0 if connection is closed</returns>
        public int CloseComm()
        {
            return client.Disconnect();
        }

        // Cleans up the connetion
        public void Dispose()
        {
            // Closes the connection when it is open, then disposes the client in either case.
            if (IsConnected())
            {
                CloseComm();
            }
            client.Dispose();
        }

        /// <summary>
        /// Checks if the client is connected
        /// </summary>
        /// <returns>true if currently connected</returns>
        public bool IsConnected()
        {
            return client.TcpClient.Connected;
        }

        /// <summary>
        /// Requests status from a cluster in FlexBox
        /// </summary>
        /// <param name="address">Given cluster address</param>
        /// <returns></returns>
        public int GetLockStat(short address)
        {
            // address is a zero-based cluster index 0-7. Any other value throws
            // IndexOutOfRangeException.
            return SendCommand(GetStatusCode, CUAdressList[address], true);
        }

        /// <summary>
        /// Requests a lock to a box to open
        /// </summary>
        /// <param name="boxNumber">BoxNumber to open (between 1-64)</param>
        /// <returns></returns>
        public int OpenLock(short boxNumber)
        {
            // Convert.ToByte throws OverflowException outside 0-255.
            return SendCommand(OpenCode, Convert.ToByte(boxNumber), false);
        }

        /// <summary>
        /// Assembles the package and sends it to FlexBox
        /// </summary>
        /// <param name="task">Type of command (getStatus or OpenBox)</param>
        /// <param name="address">BoxNumber</param>
        /// <param name="waitForReply">True if waiting for a response after sending package</param>
        /// <returns></returns>
        private int SendCommand(byte task, byte address, bool waitForReply)
        {
            // Convert.ToByte throws OverflowException if the sum passes 255. A status request to
            // the highest cluster sums to 2+112+48+3 = 165.
            byte CheckSum = Convert.ToByte(STX + address + task + ETX);
            byte[] Lsend = { STX, address, task, ETX, CheckSum };

            if (IsConnected())
            {
                // Status requests wait for the reply. Open requests only write.
                if (waitForReply)
                {
                    return client.WriteAndGetReply(Lsend);
                }
                else
                {
                    return client.Write(Lsend);
                }
            }
            else
            {
                // If not connected return the "no connection" code
                return KeyboxService.KeyboxStatus_CommunicationClosed;
            }
        }

        /// <summary>
        /// gets controller from response address number
        /// </summary>
        /// <param name="input">address from response</param>
        /// <returns></returns>
        private int AddressToController(int input)
        {
            // Reverse of CUAdressList. Address 16n gives controller n+1, and anything else gives
            // 0.
            switch (input)
            {
                case 0:
                    return 1;
                case 16:
                    return 2;
                case 32:
                    return 3;
                case 48:
                    return 4;
                case 64:
                    return 5;
                case 80:
                    return 6;
                case 96:
                    return 7;
                case 112:
                    return 8;
            }
            return 0;
        }
    }
}
