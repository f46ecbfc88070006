/*
 * Finds units on the local network by repeatedly broadcasting a serial-number query over UDP and
 * recording who answers. Start launches a background thread that, each round, sends the query,
 * collects replies for researchTimeout milliseconds, raises DiscoverEvent with serials mapped to
 * their reply entries, and raises DisappearEvent for serials from the previous round that did not
 * answer. Stop only clears the running flag, so the round in progress finishes first.
 * GetExtendedInfo separately queues a pool work item that reads one unit's name, location,
 * description and IP settings and reports them through ExtendedInfoEvent.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using DALRIVIO.LibCom;

namespace OBLARIA.MellaLix
{
    class BroadcastDiscovery
    {

        // events

        public class DeviceDiscoveredEventArgs : EventArgs
        {
            /// <summary>
            /// Maps each serial to every reply entry received for it in one round; a serial that
            /// answered twice in one round has two entries.
            /// </summary>
            private Dictionary<string, List<DeviceEntry>> entryMap;

            public DeviceDiscoveredEventArgs(Dictionary<string, List<DeviceEntry>> entryMap)
            {
                // Stores the reference as given; the discovery thread passes its working map,
                // which it clears at the start of the next round, so a handler that keeps it must
                // copy it.
                this.entryMap = entryMap;
            }

            public Dictionary<string, List<DeviceEntry>> EntryMap
            {
                get
                {
                    return entryMap;
                }
            }
        }

        public class DeviceDisappearedEventArgs : EventArgs
        {
            private String serial;

            public DeviceDisappearedEventArgs(String serial)
            {
                this.serial = serial;
            }
            public String Serial
            {
                get
                {
                    return serial;
                }
            }
        }

        public class DeviceExtendedInfoEventArgs : EventArgs
        {
            private DeviceEntry entry;

            public DeviceExtendedInfoEventArgs(DeviceEntry entry)
            {
                this.entry = entry;
            }
            public DeviceEntry Entry
            {
                get
                {
                    return entry;
                }
            }
        }


        // event registration

        public event EventHandler<DeviceDiscoveredEventArgs> DiscoverEvent;
        public event EventHandler<DeviceDisappearedEventArgs> DisappearEvent;
        public event EventHandler<DeviceExtendedInfoEventArgs> ExtendedInfoEvent;


        // device discovery

        public class DeviceEntry : IEquatable<DeviceEntry>
        {
            public String serial;
            public IPAddress addr;
            public Boolean isLinkLocalAddr;

            public String name;
            public String loc;
            public String desc;

            public IPAddress confIp;
            public IPAddress netmask;
            public IPAddress gateway;
            public bool dhcp;

            /// <summary>
            /// Entries compare equal by serial only, so the same unit seen at two addresses counts
            /// as equal.
            /// </summary>
            public bool Equals(DeviceEntry other)
            {
                return this.serial == other.serial;
            }
        }
        /// <summary>
        /// Length of each discovery round in milliseconds: how long replies are collected after one
        /// broadcast.
        /// </summary>
        private int researchTimeout = 5000;
        private bool running = false;           // set to true while thread is supposed to run
        private Thread discoverThread = null;       // the discovery thread object


        public BroadcastDiscovery() { }

        /*
         * start discovery mode in a new thread
         */
        public void Start()
        {
            // A thread not in the Running state is not aborted; since the running field is shared,
            // setting it true below also keeps such an older thread looping.
            if (discoverThread != null && discoverThread.ThreadState == ThreadState.Running)
                discoverThread.Abort();
            running = true;

            // A new Thread is a foreground thread by default, so an active discovery keeps the
            // process alive until Stop lets the loop end.
            discoverThread = new Thread(DiscoverThread);
            discoverThread.Start();
        }

        /*
         * asynchronously stops discovery mode
         * the current discovery round is still completed and reported
         */
        public void Stop()
        {
            // The loop checks this flag only between rounds, so the thread ends up to about
            // researchTimeout milliseconds later.
            running = false;
        }

        /*
         * ask the unit for additional information, result is given back via ExtendedInfoEvent
         */
        public void GetExtendedInfo(String serial, IPAddress ipaddr)
        {
            // QueueUserWorkItem passes a single state object, so the serial and address travel
            // together in this context.
            ExtendedInfoThreadContext context = new ExtendedInfoThreadContext();

            context.serial = serial;
            context.addr = ipaddr;

            // The result event is raised on the pool thread, not on the caller's thread.
            ThreadPool.QueueUserWorkItem(ExtendedInfoThreadCallback, context);
        }



        private void DiscoverThread()
        {
            int count;                      // read count
            IPAddress addrInfo = null;      // ip address info of received packet
            ComUDP broadcastCom;            // broadcast communication object

            // Only the first 18 bytes of a reply are examined, the serial being the 8 bytes at
            // offset 10.
            byte[] recv_buf = new byte[20];             // receive buffer
            byte[] command_buf = new byte[10];          // command buffer
            byte[] serial_bcd_buf = new byte[8];        // temporary serial number buffer

            // old_map holds the previous round's serials so that units missing this round can be
            // reported; new_map is rebuilt each round.
            Dictionary<String, List<DeviceEntry>> old_map = new Dictionary<string, List<DeviceEntry>>();
            Dictionary<String, List<DeviceEntry>> new_map = new Dictionary<string, List<DeviceEntry>>();


            try
            {
                // If the broadcast endpoint cannot be opened, the thread ends without raising any
                // event.
                broadcastCom = new ComUDP("255.255.255.255");
            }
            catch (Exception)
            {
                return;
            }

            // prepare the command
            Endian.BE.Write16(command_buf, 0, (ushort)Command.GetSerialNo);
            Endian.BE.Write16(command_buf, 2, 0);
            command_buf[6] = 0;
            command_buf[7] = 0;

            while (running)
            {
                new_map.Clear();

                broadcastCom.Send(command_buf, null, 0, 0);

                TimeSpan duration = TimeSpan.Zero;
                DateTime start = DateTime.Now;

                do
                {
                    // timeout
                    int timeout = Math.Max(0, researchTimeout - (int)duration.TotalMilliseconds);

                    count = broadcastCom.Read(recv_buf, 0, 20, timeout, out addrInfo);

                    // Anything shorter than 18 bytes is ignored and the loop just waits for the
                    // next packet until the round ends.
                    if (count >= 18)
                    {
                        DeviceEntry entry = new DeviceEntry();
                        Array.Copy(recv_buf, 10, serial_bcd_buf, 0, 8);

                        // Eight BCD bytes become a 16-character serial string used as the map key.
                        String serial = BCD.BCD2String(serial_bcd_buf, 0, 8);
                        entry.serial = serial;
                        entry.addr = addrInfo;
                        entry.isLinkLocalAddr = isLinkLocal(addrInfo);

                        List<DeviceEntry> entryList = null;
                        // Groups replies by serial, creating the list on the first reply for that
                        // serial.
                        if (!new_map.TryGetValue(serial, out entryList))
                        {
                            entryList = new List<DeviceEntry>();
                            new_map.Add(serial, entryList);
                        }
                        entryList.Add(entry);
                    }

                    duration = DateTime.Now - start;

                } while (duration.TotalMilliseconds < researchTimeout);


                // compare with previously discovered devices
                SendDiscoverEvent(new_map);

                // A serial is reported as disappeared after a single round without a reply.
                foreach (KeyValuePair<String, List<DeviceEntry>> pair in old_map)
                {
                    if (!new_map.ContainsKey(pair.Key))
                    {
                        // reply from this device is missing => send disappearance message
                        SendDisappearEvent(pair.Key);
                    }

                }

                // Copies the dictionary so that clearing new_map next round does not empty
                // old_map; the entry lists inside are shared between both.
                old_map = new Dictionary<string, List<DeviceEntry>>( new_map );
            }
        }

        private void ExtendedInfoThreadCallback(Object threadObject)
        {
            ExtendedInfoThreadContext context = (ExtendedInfoThreadContext)threadObject;

            bool dhcp = false;

            DeviceEntry entry = new DeviceEntry();
            entry.serial = context.serial;
            entry.addr = context.addr;
            entry.isLinkLocalAddr = isLinkLocal(entry.addr);


            // obtain unit info
            if (!UnitConfig.GetUnitInfo(entry.serial, out entry.name, out entry.loc, out entry.desc))
            {
                // If unit info cannot be read, no event is raised at all, so the caller gets no
                // answer for that serial.
                return;
            }

            //  obtain ip config
            UnitConfig.GetDynamicIP(context.serial, out dhcp);
            if (dhcp)
            {
                entry.dhcp = true;
                // With DHCP the configured fields get fixed values instead of a query;
                // IPAddress.None and IPAddress.Broadcast are both 255.255.255.255.
                entry.confIp = IPAddress.None;
                entry.netmask = IPAddress.Broadcast;
                entry.gateway = IPAddress.None;
            }
            else
            {
                entry.dhcp = false;
                UnitConfig.GetStaticIP(context.serial, out entry.confIp, out entry.netmask, out entry.gateway);
            }


            SendExtendedInfoEvent(entry);
        }

        private void SendDiscoverEvent(Dictionary<string, List<DeviceEntry>> entryMap)
        {
            // Handlers run on the discovery thread, so a slow handler delays the next broadcast
            // round.
            if (DiscoverEvent != null)
            {
                DiscoverEvent(this, new DeviceDiscoveredEventArgs(entryMap));
            }
        }
        private void SendDisappearEvent(String serial)
        {
            if (DisappearEvent != null)
            {
                DisappearEvent(this, new DeviceDisappearedEventArgs(serial));
            }
        }
        private void SendExtendedInfoEvent(DeviceEntry entry)
        {
            if (ExtendedInfoEvent != null)
            {
                ExtendedInfoEvent(this, new DeviceExtendedInfoEventArgs(entry));
            }
        }


        private bool isLinkLocal(IPAddress addr)
        {
            return addr.GetAddressBytes()[0] == 169 && addr.GetAddressBytes()[1] == 254;
        }

        /*
         * inner class that holds the info context for ip queries
         */
        private class ExtendedInfoThreadContext
        {
            public String serial;
            public IPAddress addr;
        }
    }
}
