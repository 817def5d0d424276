using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace AutoEthernetAnalyser
{
    /// <summary>
    /// Runs one capture thread that feeds packetFIFO and several parsing threads that drain it.
    /// Rows or chart points are kept in dequeue order through pIdFIFO, and everything stops once
    /// IsOk turns false.
    /// </summary>
    public class  P4_NetworkSniffer
    {
        // Used to setup private bool IsOk (thread safeware)
        private bool IsOk
        {
            // IsOk is the only stop signal for all worker threads, so every read and write goes
            // through this lock.
            get { lock (isOkLock) { return isOk;  } }
            set { lock (isOkLock) { isOk = value; } }
        }
        // when closing thread is shutting down
        private bool isOk;
        // Used for locking private bool isOk
        private object isOkLock = new object();

        // Used to setup private int packetCounter (thread safeware)
        public int PacketCounter
        {
            get { lock (packetCounterLock) { return packetCounter; } }
            set { lock (packetCounterLock) {  packetCounter = value; } }
        }
        // Number of the next parsed packet
        private int packetCounter = 1;
        // Used for locking private int packetCounter
        private object packetCounterLock = new object();

        // Constructor - initializes sniffer
        public P4_NetworkSniffer()
        {
            IsOk = false;
        }

        // Sniffing job
        public void SniffingJob(string devName)
        {
            // Zero means the device opened. Any other value shows an error box from this worker
            // thread, and no capture is started.
            if (P4_NetworkManager.openPcapDevice(devName) == 0)
            {
                try
                {
                    // KillSniffer may already have cleared IsOk before this thread got the device
                    // open, so native capture is never switched on in that case.
                    if (IsOk == false) // if user already killed this thread
                    {
                        return;
                    }
                    // The native flag has to be set before packetCapture starts, because that
                    // function runs its loop while the flag stays 1.
                    P4_NetworkManager.setSniffIsOk(1); // Inits sniffing in .dll

                    // Launches new thread in .dll that is saving packets into queue
                    Thread p = new Thread(() => P4_NetworkManager.packetCapture());
                    p.Start();
                    while (true)
                    {
                        // Reading from the native queue happens under sniffingMutex, so only one
                        // listener pulls packets at a time, even if listenningThreadsCount is
                        // raised.
                        sniffingMutex.WaitOne();
                        if (IsOk == false)
                        {
                            sniffingMutex.ReleaseMutex();
                            P4_NetworkManager.setSniffIsOk(0); // Kills packet sniffing in .dll
                            return;
                        }

                        string hex_packet = P4_NetworkManager.getOnePacketQueue();
                        sniffingMutex.ReleaseMutex();

                        // "N/A" means the native queue is empty. The 1 ms sleep keeps this loop
                        // from spinning a core.
                        if (string.Compare(hex_packet, "N/A") == 0)
                        {
                            Thread.Sleep(1); // ms
                            continue;
                        }

                        // IsOk is checked again under the queue lock, so no packet is enqueued
                        // after shutdown has begun. Each exit also clears the native flag so
                        // packetCapture stops.
                        queueMutex.WaitOne();
                        if (IsOk == false)
                        {
                            queueMutex.ReleaseMutex();
                            P4_NetworkManager.setSniffIsOk(0); // Kills packet sniffing in .dll
                            return;
                        }

                        packetFIFO.Enqueue(hex_packet);
                        queueMutex.ReleaseMutex();

                        if (IsOk == false)
                        {
                            break;
                        }
                    }
                    P4_NetworkManager.setSniffIsOk(0); // Kills packet sniffing in .dll
                }
                catch (OperationCanceledException)
                {
                }
            }
            else
            {
                IsOk = false; // the parsers stop, and the sniffer can be started again
                MessageBox.Show("ERROR! Problem while loading sniffing device. Please ensure, you choosed right device.", "Wrong sniffing device",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        // Parse data for dataGridView + launch sniffing thread inside of dll
        public void ParsingJob(DataGridView gridView)
        {
            Console.WriteLine("OK! Parser inited");
            // The managed thread id is the token this thread puts in pIdFIFO to hold its place in
            // output order.
            int my_id = System.Threading.Thread.CurrentThread.ManagedThreadId;

            // MULTIPLEXED DATA
            List<List<object>> muxedPacket = new List<List<object>>(); // last multiplexed row
            // muxedPacket keeps grid rows from earlier plain packets. Later multiplexed packets
            // are matched against column 7 of these rows by P_ID.
            while (true)
            {
                if (IsOk == false)
                {
                    return;
                }

                queueMutex.WaitOne();
                if (packetFIFO.Count == 0)
                {
                    queueMutex.ReleaseMutex();
                    if (IsOk == false)
                    {
                        return;
                    }

                    Thread.Sleep(1); // wait untill new packet will come

                    if (IsOk == false)
                    {
                        return;
                    }
                    continue;
                }

                //get packet from FIFO
                string hex_packet = packetFIFO.Dequeue();

                // The id is added to pIdFIFO while queueMutex is still held, so the order of
                // pIdFIFO matches the order packets left packetFIFO. Releasing queueMutex first
                // would let two parsers swap places.
                mPid.WaitOne();
                pIdFIFO.Add(my_id);
                mPid.ReleaseMutex();

                queueMutex.ReleaseMutex();
                // Returning here leaves this thread's id in pIdFIFO. That only happens during
                // shutdown, when waiting parsers stop too and KillSniffer clears pIdFIFO.
                if (IsOk == false)
                {
                    return;
                }

                if (string.Compare(hex_packet, "N/A") != 0)
                {
                    if (IsOk == false)
                    {
                        return;
                    }
                    string data;
                    P3_ArxmlParser.GetNodeValueWithParams("DATA", hex_packet, out data);

                    bool multiplexed = false;
                    bool multiplexedFilterFound = false;
                    bool filterFound = true;

                    //MULTIPLEXING OF DATA
                    // Check if I have filter for parsing
                    List<List<object>> filteredPacket = new List<List<object>>(); // last multiplexed row
                    List<List<string>> muxedSignals = new List<List<string>>();

                    // In multiplexer and filtering windows the payload is split into sub-packets
                    // of (P_ID, P_DATA) by the native parser. SZ gives how many sub-packets there
                    // are.
                    if (ProgramConfigData.newWindowType == ProgramConfigData.multiplexerId || ProgramConfigData.newWindowType == ProgramConfigData.snifferFilteringId) // we should filter our recorded signals
                    {
                        multiplexed = true;
                        if (ProgramConfigData.newWindowType == ProgramConfigData.snifferFilteringId)
                        {
                            // In filtering mode a packet is kept only when one of its P_IDs is in
                            // ProgramConfigData.filters. The flag turns true at the first match
                            // and stays true for the remaining sub-packets.
                            filterFound = false; // if filtering is enabled we need to filter packets as well as signals
                        }
                        string dataParsed = P4_NetworkManager.getParsedDataFromHex(data); // for parsing hex data:  typedef std::vector<std::string> (VM = std::vector(P_ID, DATA);)

                        string amount; // INT as string
                        P3_ArxmlParser.GetParamValue("SZ", dataParsed, out amount);

                        int amountValue = Conversions.ConvertToInt(amount);

                        for (int i = 0; i < amountValue; i++)
                        {
                            muxedSignals.Add(new List<string>()
                                {

                                });

                            string datas;
                            P3_ArxmlParser.GetNodeValueWithParams("P_DATA" + i, dataParsed, out datas);

                            string P_ID;
                            P3_ArxmlParser.GetParamValue("P_ID", datas, out P_ID);
                            string P_DATA;
                            P3_ArxmlParser.GetParamValue("P_DATA", datas, out P_DATA);

                            muxedSignals[muxedSignals.Count - 1].Add(P_ID);
                            muxedSignals[muxedSignals.Count - 1].Add(P_DATA);

                            int P_ID_INT = Conversions.ConvertToInt(P_ID);

                            if (ProgramConfigData.newWindowType == ProgramConfigData.snifferFilteringId)
                            {
                                foreach (int key in ProgramConfigData.filters)
                                {
                                    if (key == P_ID_INT)
                                    {
                                        filterFound = true;
                                        break;
                                    }
                                }
                                if (!filterFound)
                                {
                                    continue;
                                }
                            }

                            // Display all rows that was recorded ==> SHOW TO USER!
                            for (int j = 0; j < muxedPacket.Count; j++) // I need to find what rows were recorded
                            {
                                // A stored row must have more than 13 columns, because columns 7,
                                // 10, 11 and 13 are read or written later.
                                if (muxedPacket[j].Count > 13 && Conversions.ConvertToInt(muxedPacket[j][7].ToString()) == P_ID_INT)
                                {
                                    filteredPacket.Add(new List<object>()); //   Pro kazde P_ID
                                    filteredPacket[filteredPacket.Count - 1].AddRange(muxedPacket[j]);

                                    if (!multiplexedFilterFound)
                                    {
                                        multiplexedFilterFound = true;
                                    }
                                }
                            }
                        }
                    }

                    // NORMAL DATA ---> append packet to dataGridView
                    if (multiplexed == false)
                    {
                        // In destination filtering, both addresses must match when both are valid,
                        // only the valid one is compared when just one is, and every packet passes
                        // when neither is valid. The expected addresses are compared against
                        // lower-cased packet text.
                        if (ProgramConfigData.newWindowType == ProgramConfigData.destFilteringId)
                        {
                            // If we have filter for IP (filter packets based on IP)
                            string infos;
                            P3_ArxmlParser.GetNodeValueWithParams("INFO", hex_packet, out infos);
                            string src = "";
                            string dst = "";
                            bool filterIP = false;

                            if ((ProgramConfigData.destFiltering.getSrcIsValid() == 1) && (ProgramConfigData.destFiltering.getDstIsValid() == 1))
                            {
                                P3_ArxmlParser.GetParamValue("sIPv6", infos, out src);
                                P3_ArxmlParser.GetParamValue("dIPv6", infos, out dst);

                                if ((String.Compare(src.ToLower(), ProgramConfigData.destFiltering.getSrcIp()) == 0) && (String.Compare(dst.ToLower(), ProgramConfigData.destFiltering.getDstIp()) == 0))
                                {
                                    filterIP = true;
                                }
                            }
                            else if ((ProgramConfigData.destFiltering.getSrcIsValid() != 1) && (ProgramConfigData.destFiltering.getDstIsValid() == 1))
                            {
                                P3_ArxmlParser.GetParamValue("dIPv6", hex_packet, out dst);

                                if (String.Compare(dst.ToLower(), ProgramConfigData.destFiltering.getDstIp()) == 0)
                                {
                                    filterIP = true;
                                }
                            }
                            else if ((ProgramConfigData.destFiltering.getSrcIsValid() == 1) && (ProgramConfigData.destFiltering.getDstIsValid() != 1))
                            {
                                P3_ArxmlParser.GetParamValue("sIPv6", hex_packet, out src);

                                if (String.Compare(src.ToLower(), ProgramConfigData.destFiltering.getSrcIp()) == 0)
                                {
                                    filterIP = true;
                                }
                            }
                            else
                            {
                                filterIP = true;
                            }

                            // A dropped packet must take its own id out of pIdFIFO, or every later
                            // parser would wait on it forever.
                            if (filterIP == false)
                            {
                                mPid.WaitOne();
                                pIdFIFO.Remove(my_id);
                                mPid.ReleaseMutex();
                                continue;
                            }
                        }

                        if (string.IsNullOrEmpty(data)) // dont append packet if there is any problem with recording
                        {
                            mPid.WaitOne();
                            pIdFIFO.Remove(my_id);
                            mPid.ReleaseMutex();
                            continue;
                        }
                    }

                    //ARXML query
                    if ((multiplexed == false) || ((filteredPacket.Count == 0) && filterFound))
                    {
                        hex_packet += P3_ArxmlParser.arxmlQuerry(data);
                    }

                    if (IsOk == false)
                    {
                        return;
                    }

                    //FIFO order
                    mPid.WaitOne();
                    // Waits until this thread's id is at the head of pIdFIFO, so rows are appended
                    // in the order packets were dequeued and not in the order parsing finished.
                    // A stop ends the wait, as the id ahead may belong to a parser that returned.
                    int firstPack = pIdFIFO[0];
                    mPid.ReleaseMutex();
                    while (my_id != firstPack)
                    {
                        if (IsOk == false)
                        {
                            return;
                        }
                        P4_NetworkManager.sleepMicroseconds(1); // Wait for my process runs
                        mPid.WaitOne();
                        firstPack = pIdFIFO[0];
                        mPid.ReleaseMutex();
                    }
                    dataGridMutex.WaitOne();
                    if (IsOk == false)
                    {
                        dataGridMutex.ReleaseMutex();
                        return;
                    }

                    // APPEND DATA TO DATAGRIDVIEWS

                    List<List<object>> tempRow = new List<List<object>>();
                    if ((multiplexed == false) || ((filteredPacket.Count == 0) && filterFound))
                    {
                        tempRow = P3_ArxmlParser.AppendPacketToDataGridView(gridView, hex_packet, PacketCounter);
                        // The counter goes up only when at least one row was appended, so rows are
                        // numbered without gaps.
                        if (tempRow.Count > 0)
                            PacketCounter++;
                    }
                    else
                    {
                        // if amount == 0 ==> do nothing
                        if (filteredPacket.Count > 0)
                        {
                            for (int i = 0; i < filteredPacket.Count; i++)
                            {
                                if (filteredPacket[i].Count > 13)
                                {
                                    // update number of packets recorded
                                    filteredPacket[i][0] = PacketCounter;
                                    // Filtering signal from row if filter is not set
                                    int st_pos = Conversions.ConvertToInt(filteredPacket[i][10].ToString());
                                    int lenght = Conversions.ConvertToInt(filteredPacket[i][11].ToString());

                                    for (int j = 0; j < muxedSignals.Count; j++)
                                    {
                                        if (muxedSignals[j].Count >= 2 && (String.Compare(filteredPacket[i][7].ToString(), muxedSignals[j][0]) == 0))
                                        {
                                            string tempBinary = Conversions.HexToBinary(muxedSignals[j][1]);
                                            // Cuts the signal bits out of the sub-packet payload.
                                            // For example, with st_pos 4 and length 8, a payload
                                            // of "1234" becomes binary 0001001000110100; bits 4 to
                                            // 11 are 00100011, which is 23 in hex. If the payload
                                            // is too short, the whole value is kept.
                                            if (tempBinary.Length >= st_pos + lenght)
                                            {
                                                tempBinary = tempBinary.Substring(st_pos, lenght);
                                            }
                                            filteredPacket[i][13] = Conversions.BinaryToHex(tempBinary);
                                        }
                                    }

                                    P5_MyLittleExcel.AppendRow(gridView, filteredPacket[i]);
                                }
                            }
                            PacketCounter++;
                        }
                    }
                    dataGridMutex.ReleaseMutex();

                    // Remember rows of the appended packet, so later multiplexed packets can be matched against them
                    if (multiplexed == true && filteredPacket.Count == 0 && tempRow.Count > 0 && multiplexedFilterFound == false)
                    {
                        muxedPacket?.AddRange(tempRow);
                    }

                    mPid.WaitOne();
                    // Removing the head hands the turn to the next parser. This must happen after
                    // the grid append, or the output order would break.
                    pIdFIFO.RemoveAt(0);
                    mPid.ReleaseMutex();
                }
            } //end of while(true)
        }


        // Parse data for dataVisualisation chart + launch sniffing thread inside of dll
        public void ParsingJob(Chart chart)
        {
            int my_id = System.Threading.Thread.CurrentThread.ManagedThreadId;

            // MULTIPLEXED DATA
            List<List<int>> graphData = new List<List<int>>();
            while (true)
            {
                if (IsOk == false)
                {
                    return;
                }

                queueMutex.WaitOne();
                if (packetFIFO.Count == 0)
                {
                    queueMutex.ReleaseMutex();
                    if (IsOk == false)
                    {
                        return;
                    }

                    Thread.Sleep(1); // wait untill new packet will come

                    if (IsOk == false)
                    {
                        return;
                    }
                    continue;
                }

                //get packet from FIFO
                string hex_packet = packetFIFO.Dequeue();

                mPid.WaitOne();
                pIdFIFO.Add(my_id);
                mPid.ReleaseMutex();

                queueMutex.ReleaseMutex();

                if (IsOk == false)
                {
                    return;
                }

                if (string.Compare(hex_packet, "N/A") != 0)
                {
                    if (IsOk == false)
                    {
                        return;
                    }

                    string data;
                    P3_ArxmlParser.GetNodeValueWithParams("DATA", hex_packet, out data);

                    bool filterFound = false;
                    List<List<string>> muxedSignals = new List<List<string>>();
                    List<int> selectedSignalValues = new List<int>();
                    string hex_data = "0";

                    string dataParsed = P4_NetworkManager.getParsedDataFromHex(data); // for parsing hex data:  typedef std::vector<std::string> (VM = std::vector(P_ID, DATA);)

                    string amount; // INT as string
                    P3_ArxmlParser.GetParamValue("SZ", dataParsed, out amount);

                    int amountValue = Conversions.ConvertToInt(amount);

                    for (int i = 0; i < amountValue; i++)
                    {
                        muxedSignals.Add(new List<string>()
                            {

                            });

                        string datas;
                        P3_ArxmlParser.GetNodeValueWithParams("P_DATA" + i, dataParsed, out datas);

                        string P_ID;
                        P3_ArxmlParser.GetParamValue("P_ID", datas, out P_ID);
                        string P_DATA;
                        P3_ArxmlParser.GetParamValue("P_DATA", datas, out P_DATA);

                        muxedSignals[muxedSignals.Count - 1].Add(P_ID);
                        muxedSignals[muxedSignals.Count - 1].Add(P_DATA);

                        int P_ID_INT = Conversions.ConvertToInt(P_ID);

                        // Display all rows that was recorded ==> SHOW TO USER!
                        for (int j = 0; j < graphData.Count; j++) // I need to find what rows were recorded
                        {
                            if (graphData[j].Count > 2 && graphData[j][0] == P_ID_INT)
                            {
                                filterFound = true;

                                selectedSignalValues.Add(graphData[j][0]);
                                selectedSignalValues.Add(graphData[j][1]);
                                selectedSignalValues.Add(graphData[j][2]);
                                break;
                            }
                        }
                        // Only the first sub-packet whose P_ID is already known is used. The rest
                        // of the packet's sub-packets are not read.
                        if (filterFound)
                        {
                            break;
                        }
                    }

                    // NORMAL DATA ---> find selected signal in parsed packet
                    if (!filterFound)
                    {
                        hex_packet += P3_ArxmlParser.arxmlQuerry(data);

                        if (IsOk == false)
                        {
                            return;
                        }

                        int index;
                        // Get information "DATA" from packet with name
                        P3_ArxmlParser.GetParamValueIndex(ProgramConfigData.signalViewer.selectedSignalName, hex_packet, out index);

                        if (index != -1) // if message is found (if name was set correctly)
                        {
                            P3_ArxmlParser.GetParamValue("DATA", hex_packet, out hex_data, index);

                            if (!string.IsNullOrEmpty(hex_data) && String.Compare(hex_data, "N/A") != 0)
                            {
                                string st_pos; // INT as string
                                P3_ArxmlParser.GetParamValue("ST_POS", hex_packet, out st_pos, index);
                                int st_pos_value = Conversions.ConvertToInt(st_pos);

                                string lenght; // INT as string
                                P3_ArxmlParser.GetParamValue("LEN", hex_packet, out lenght, index);
                                int lenght_value = Conversions.ConvertToInt(lenght);

                                // Every sub-packet id of this packet is stored with the same start
                                // and length, so any of them can later be decoded by the shortcut
                                // branch.
                                for (int j = 0; j < muxedSignals.Count; j++)
                                {
                                    graphData.Add(new List<int>());
                                    int tempIndex = (graphData.Count - 1);
                                    graphData[tempIndex].Add(Conversions.ConvertToInt(muxedSignals[j][0]));
                                    graphData[tempIndex].Add(st_pos_value);
                                    graphData[tempIndex].Add(lenght_value);
                                }
                                filterFound = true;
                            }
                            // A signal without data ("N/A" when its PDU has none) draws no point.
                        }
                    }
                    // VAR DATA
                    else if (selectedSignalValues.Count > 2)
                    {
                        int P_ID = selectedSignalValues[0];
                        int st_pos = selectedSignalValues[1];
                        int lenght = selectedSignalValues[2];

                        for (int j = 0; j < muxedSignals.Count; j++)
                        {
                            if (muxedSignals[j].Count >= 2 && (String.Compare(P_ID.ToString(), muxedSignals[j][0]) == 0))
                            {
                                hex_data = Conversions.HexToBinary(muxedSignals[j][1]);
                                if (hex_data.Length >= lenght + st_pos)
                                {
                                    hex_data = hex_data.Substring(st_pos, lenght);
                                }
                                hex_data = Conversions.BinaryToHex(hex_data);
                            }
                        }

                        // A sub-packet without data gives an empty value, which draws no point.
                        filterFound = !string.IsNullOrEmpty(hex_data);
                    }

                    //FIFO order and chart update
                    if (filterFound)
                    {
                        // thread safeware - for not missing any line/signal change
                        int history = 0;
                        lock (ProgramConfigData.signalViewer)
                        {
                            // The history value is read under a lock on signalViewer, so one point
                            // uses a consistent value while the UI may change it.
                            history = ProgramConfigData.signalViewer.history;
                        }

                        mPid.WaitOne();
                        int firstPack = pIdFIFO[0];
                        mPid.ReleaseMutex();
                        while (my_id != firstPack)
                        {
                            if (IsOk == false)
                            {
                                return;
                            }
                            P4_NetworkManager.sleepMicroseconds(100); // Wait for my process runs
                            mPid.WaitOne();
                            firstPack = pIdFIFO[0];
                            mPid.ReleaseMutex();
                        }
                        PacketCounter++;
                        P7_ChartMaster.SetDataToGraph(chart,
                            P7_ChartMaster.TimeToCoord(ProgramConfigData.signalViewer.sw), Convert.ToInt32(hex_data,16), history);


                        // Shows a message box once, when the counter reaches exactly 1000.
                        if (PacketCounter == 1000)
                        {
                            MessageBox.Show("Parsed packets=" + PacketCounter);
                        }


                        mPid.WaitOne();
                        pIdFIFO.RemoveAt(0);
                        mPid.ReleaseMutex();

                        continue;
                    }
                }

                // remove from pid fifo
                mPid.WaitOne();
                // When no point is drawn, the id is removed by value and not from the head,
                // because this thread skipped the ordered wait.
                pIdFIFO.Remove(my_id);
                mPid.ReleaseMutex();
            } //end of while(true)
        }

        // Start sniffer with output to dataGridView (in form1) + launch sniffing thread inside of dll
        public void StartSniffer(string devName, DataGridView gridView)
        {
            if (IsOk == true) // if sniffing is already working
            {
                return;
            }

            if (ProgramConfigData.newWindowType == ProgramConfigData.oldWindowType) // If used user choose right window for sniffing
            {
                // Some applications could use set number of threads for example 8 (using different approach than loop down below + making array of applications like threadStatus[NUMBER_OF_THREADS]) 

                if ((ProgramConfigData.newWindowType == ProgramConfigData.notParseId) || (ProgramConfigData.newWindowType == ProgramConfigData.destFilteringId) || (ProgramConfigData.filters.Count > 0)) // Filters are in different places - don't multiplex this!
                {
                    IsOk = true;
                    threads = new List<Thread>();

                    // Multiple threads can be created using the following code:
                    for (int i = 0; i < listenningThreadsCount; i++)
                    {
                        // The capture thread and the parser threads all start at once. Parsers
                        // just sleep until the queue has packets.
                        Thread t = new Thread(() => SniffingJob(devName));
                        t.Start();
                        threads.Add(t);
                    }
                    for (int i = 0; i < arxmlThreadsCount; i++)
                    {
                        Thread t = new Thread(() => ParsingJob(gridView));
                        t.Start();
                        threads.Add(t);
                    }
                }
                else
                {
                    Console.WriteLine(ProgramConfigData.newWindowType);
                    MessageBox.Show("ERROR! No valid filter was chosen.\n Please choose filter.\n", "No valid filter",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("ERROR! Internal error. New window index differs from former.\n", "Internal problem",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Console.WriteLine("SNIFFER STARTED (table)");
        }

        // Chart overload, to call ParsingJob(Chart chart)
        public void StartSniffer(string devName, Chart chart)
        {
            if (IsOk == true) // if sniffing is already working
            {
                return;
            }

            if (ProgramConfigData.newWindowType != ProgramConfigData.oldWindowType)
            {
                MessageBox.Show("ERROR! Internal error. New window index differs from former.\n", "Internal problem",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (ProgramConfigData.newWindowType == ProgramConfigData.signalViewerId) // If used user choose right window for sniffing
            {
                // Some applications could use set number of threads for example 8 (using different approach than loop down below + making array of applications like threadStatus[NUMBER_OF_THREADS]) 

                IsOk = true;
                threads = new List<Thread>();

                // Multiple threads can be created using the following code:
                for (int i = 0; i < listenningThreadsCount; i++)
                {
                    Thread t = new Thread(() => SniffingJob(devName));
                    t.Start();
                    threads.Add(t);
                }
                for (int i = 0; i < arxmlThreadsCount; i++)
                {
                    Thread t = new Thread(() => ParsingJob(chart));
                    t.Start();
                    threads.Add(t);
                }
            }
            else
            {
                MessageBox.Show("ERROR! Wrong window for sniffing signal choosen.\n Please select Signal viewer.\n", "Wrong window for sniffing signal choosen",
                MessageBoxButtons.OK, MessageBoxIcon.Error);

            }

            Console.WriteLine("SNIFFER STARTED (chart)");
        }
        // Killing snifer

        public void KillSniffer()
        {
            // Clears IsOk first and then joins every worker, so the device is closed and the
            // queues cleared only when no thread still uses them.
            if (IsOk == false) // if sniffing is NOT already working
            {
                return;
            }

            IsOk = false;

            if (threads != null)
            {
                for (int i = 0; i < threads.Count; i++)
                {
                    threads[i].Join();
                }

                threads.Clear();
            }

            if (P4_NetworkManager.closePcapDevice() != 0) // =0 ok ; !=0 error
            {
                MessageBox.Show("ERROR! Problem while closing device, please restart aplication.", "Cannot close sniffing device",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The packet number restarts at 1 for the next session, and pIdFIFO is cleared of the
            // ids left by threads that stopped mid-work.
            PacketCounter = 1;
            mPid.WaitOne();
            pIdFIFO.Clear();
            mPid.ReleaseMutex();

            queueMutex.WaitOne();
            packetFIFO.Clear();
            queueMutex.ReleaseMutex();
            Console.WriteLine("SNIFFER KILLED");
        }

        /// <summary>
        /// Accepts only the full eight-group form, with exactly seven colons and four hex digits
        /// per group. For example, "fe80:0000:0000:0000:0000:0000:0000:0001" passes and "fe80::1"
        /// fails.
        /// </summary>
        public static bool Ipv6Check(string ipv6, bool verbose = false) // check ipv6 format
        {
            bool filterIP = true;

            int sCount = 0;
            for (int i = 0; i < ipv6.Length; i++)
            {
                if (ipv6[i] == ':')
                {
                    sCount++;
                }
            }

            if (sCount != 7) // Only full (not shortened) IPv6 addresses are accepted
            {
                if (verbose == true)
                {
                    MessageBox.Show("ERROR! Inserted IPv6 must have 7x ':'.\n IPv6 must be in format: (xxxx:xxxx:xxxx:xxxx:xxxx:xxxx:xxxx:xxxx).\n", "Wrong IPv6 address",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                filterIP = false;
            }
            else
            {
                int i = 0;
                int j = 0;
                for (int ii = 0; ii <= sCount; ii++)
                {
                    if (ii < sCount)
                    {
                        j = ipv6.IndexOf(":", i);
                    }
                    else
                    {
                        j = ipv6.Length;
                    }

                    // When the address starts with ':', the first IndexOf returns 0, and the empty
                    // first group fails the length check like any other.
                    if (j >= 0)
                    {
                        string part = ipv6.Substring(i, j - i);
                        if (part.Length != 4)
                        {
                            if (verbose == true)
                            {
                                MessageBox.Show("ERROR! No shortcuts of IPv6 allowed.\n IPv6 must be in format: (xxxx:xxxx:xxxx:xxxx:xxxx:xxxx:xxxx:xxxx).\n", "Wrong IPv6 address",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            filterIP = false;
                            break;
                        }

                        int temp = 0;
                        if (!int.TryParse(part, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out temp))
                        {
                            if (verbose == true)
                            {
                                MessageBox.Show("ERROR! Inserted data is not in hexadecimal format (" + part + ").\n Please check what you write and try it again.\n", "Wrong IPv6 address",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            filterIP = false;
                            break;
                        }
                    }
                    i = j + 1;
                }
            }

            return filterIP;
        }

        // Getting packets from .dll queue thread safeware
        private static System.Threading.Mutex sniffingMutex = new System.Threading.Mutex();
        // Queue packetFIFO thread safeware
        private static System.Threading.Mutex queueMutex = new System.Threading.Mutex();
        // Used for inserting line into dataGridView -> must be thread safeware
        private static System.Threading.Mutex dataGridMutex = new System.Threading.Mutex();
        // Just for testing purposes
        private static System.Threading.Mutex testMutex = new System.Threading.Mutex();
        // Thread ID FIFO id safeware
        private static System.Threading.Mutex mPid = new System.Threading.Mutex();
        // Must be FIFO to get FIFO order while inserting Id
        private static List<int> pIdFIFO = new List<int>();

        // Main queue for packets storing (hex strings)
        private static Queue<string> packetFIFO = new Queue<string>();

        // Just for information
        private static int numberOfThreads = Environment.ProcessorCount;

        /// <summary>
        /// Uses the processor count minus four for parsing threads, but never fewer than one. On an
        /// 8-core machine that gives 4 parsers; on 4 cores or fewer it gives 1.
        /// </summary>
        private static int arxmlThreadsCount = Math.Max(1, Environment.ProcessorCount - 4); // number of threads for parsing of arxml

        // Threads
        private static int listenningThreadsCount = 1; // number of threads for sniffing
        private static int sniffingThreadsCount = 1;

        // List of running threads
        private static List<Thread> threads;
    }

    public static class P6_Errors
    {
        public static void showErr(string dialogName, string dialogText)
        {
            MessageBox.Show(dialogText, dialogName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public static void showWarn(string dialogName, string dialogText)
        {
            MessageBox.Show(dialogText, dialogName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        public static readonly string[] ARXML_LOAD_ERROR = { "ERROR! Problems with loading XML/ARXML, please load it manualy and repeat action.", "Cannot load xml/arxml" };
    }
}
