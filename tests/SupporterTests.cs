using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using OBLARIA.MellaLix;
using Xunit;

namespace Tests
{
    public class SupporterTests
    {
        // the last state each unit reported, and whether the run ended
        class Run
        {
            /// <summary>
            /// Keyed by serial, so a later update replaces an earlier one; All keeps every update
            /// in the order it came.
            /// </summary>
            public ConcurrentDictionary<string, string> States = new ConcurrentDictionary<string, string>();
            public ConcurrentQueue<string> All = new ConcurrentQueue<string>();
            public ManualResetEventSlim Ended = new ManualResetEventSlim();

            public void Update(object sender, UploadLog.StateUpdatedEvtArgs e)
            {
                States[e.Serial] = e.State;
                All.Enqueue(e.Serial + " " + e.State);
            }

            public void Done(object sender)
            {
                Ended.Set();
            }

            // the uploaders cap the thread pool at 5 (SetMaxThreads), which the test host and the
            // in-process stand-in share; the program's own UI thread is no pool thread
            public void Start(Action start)
            {
                ThreadPool.SetMaxThreads(64, 64);
                start();
                // On a timeout the assert message lists every state seen, which shows where each
                // unit stopped.
                Assert.True(Ended.Wait(30000), string.Join("\n", All));
            }
        }

        private static string TempFile(string name, int size)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            // The bytes count 0, 1, 2 and so on, wrapping after 255; a second call with the same
            // name overwrites the file.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return path;
        }

        [Fact]
        public void DiscoveryFindsUnitsWithInfoAndDropsSilentOnes()
        {
            BroadcastDiscovery discover = new BroadcastDiscovery();
            BlockingCollection<Dictionary<string, List<BroadcastDiscovery.DeviceEntry>>> rounds = new BlockingCollection<Dictionary<string, List<BroadcastDiscovery.DeviceEntry>>>();
            BlockingCollection<string> gone = new BlockingCollection<string>();
            BlockingCollection<BroadcastDiscovery.DeviceEntry> info = new BlockingCollection<BroadcastDiscovery.DeviceEntry>();
            // The handlers run off the test thread, so each event goes into a blocking collection
            // that the test waits on with a timeout. The entry map is copied so the test reads a
            // snapshot of that round.
            discover.DiscoverEvent += (s, e) => rounds.Add(new Dictionary<string, List<BroadcastDiscovery.DeviceEntry>>(e.EntryMap));
            discover.DisappearEvent += (s, e) => gone.Add(e.Serial);
            discover.ExtendedInfoEvent += (s, e) => info.Add(e.Entry);
            discover.Start();

            Dictionary<string, List<BroadcastDiscovery.DeviceEntry>> map;
            Assert.True(rounds.TryTake(out map, 10000));
            foreach (UnitStandIn.Unit unit in Lan.Units.Units)
                Assert.Equal(unit.Address, map[unit.Serial].Single().addr);

            discover.GetExtendedInfo(Lan.A.Serial, Lan.A.Address);
            BroadcastDiscovery.DeviceEntry entry;
            Assert.True(info.TryTake(out entry, 10000));
            // Name, location and description come from the text after A's address in Lan.
            Assert.Equal(new[] { "Pump", "Hall A", "north" }, new[] { entry.name, entry.loc, entry.desc });
            Assert.False(entry.dhcp);
            Assert.Equal(Lan.A.Address, entry.confIp);
            Assert.Equal(IPAddress.Parse("255.0.0.0"), entry.netmask);

            // C is left stopped; no other test here uses it.
            Lan.C.Stop();
            string serial;
            Assert.True(gone.TryTake(out serial, 15000));
            Assert.Equal(Lan.C.Serial, serial);
            discover.Stop();
        }

        [Fact]
        public void UnitConfigSetsStaticAndDynamicIP()
        {
            IPAddress ip, mask, gateway;
            bool dhcp;
            // UnitConfig is given only a serial, never an address. The static settings read back
            // as they were set, and DHCP reads as off.
            UnitConfig.SetStaticIP(Lan.D.Serial, IPAddress.Parse("10.1.2.3"), IPAddress.Parse("255.255.0.0"), IPAddress.Parse("10.1.0.1"));
            UnitConfig.GetStaticIP(Lan.D.Serial, out ip, out mask, out gateway);
            Assert.Equal("10.1.2.3 255.255.0.0 10.1.0.1", ip + " " + mask + " " + gateway);
            UnitConfig.GetDynamicIP(Lan.D.Serial, out dhcp);
            Assert.False(dhcp);

            // Switching to dynamic addressing turns the DHCP flag on.
            UnitConfig.SetDynamicIP(Lan.D.Serial);
            UnitConfig.GetDynamicIP(Lan.D.Serial, out dhcp);
            Assert.True(dhcp);

            // a unit that does not answer
            UnitConfig.GetStaticIP("1190000000000099", out ip, out mask, out gateway);
            // A serial that no unit has gives a null address, not an exception.
            Assert.Null(ip);
        }

        [Fact]
        public void SoftwareUploadStoresPackagesAndRefusesWhatItChecks()
        {
            string package = TempFile("package.bin", 3000);
            int packages = Lan.B.Packages.Count, reboots = Lan.B.Reboots;
            // a unit that answers its serial on port 2603 but takes no upload
            byte[] serial = { 0x11, 0x90, 0, 0, 0, 0, 0, 0x21 };
            Peer noHttp = new Peer("127.0.0.21", request => new[] { Peer.Frame(request, serial) });
            Run run = new Run();
            // Five units give five outcomes. B completes. A fails the product id check. A wrong
            // serial at B's address fails the serial check. D has no file to read. The Peer at .21
            // gets as far as the upload, whose connection fails.
            SoftwareUpload upload = new SoftwareUpload(new List<SoftwareUpload.Unit>
            {
                new SoftwareUpload.Unit(Lan.B.Serial, Lan.B.Address.ToString(), true, new List<string> { package }),
                new SoftwareUpload.Unit(Lan.A.Serial, Lan.A.Address.ToString(), false, new List<string> { package }),
                new SoftwareUpload.Unit("1190000000000009", Lan.B.Address.ToString(), false, new List<string> { package }),
                new SoftwareUpload.Unit(Lan.D.Serial, Lan.D.Address.ToString(), false, new List<string> { "/nonexistent/package.bin" }),
                new SoftwareUpload.Unit("1190000000000021", "127.0.0.21", false, new List<string> { package }),
            });
            upload.StateUpdated += run.Update;
            upload.RunEnded += run.Done;
            run.Start(upload.StartUpload);
            // The Peer is closed only after the run, because its unit has to answer until then.
            noHttp.Dispose();

            Assert.Equal("Complete", run.States[Lan.B.Serial]);
            // The new package sits at the old count and holds the whole 3000-byte file.
            Assert.Equal(3000, Lan.B.Packages[packages].Length);
            Assert.Equal(reboots + 1, Lan.B.Reboots);
            Assert.Equal("Verifying product id... failed! (unsupported product)", run.States[Lan.A.Serial]);
            Assert.Empty(Lan.A.Packages);
            Assert.Equal("Verifying serial... failed!", run.States["1190000000000009"]);
            Assert.Equal("Reading file /nonexistent/package.bin failed", run.States[Lan.D.Serial]);
            Assert.Equal("Uploading file... connection failed", run.States["1190000000000021"]);
            // Only one package was stored, although the wrong-serial entry shares B's address.
            Assert.Equal(packages + 1, Lan.B.Packages.Count);

            // the unit answers a non-zero statuscode
            run = new Run();
            // D refuses a zero-byte package, and the unit's reason appears in the state text.
            upload = new SoftwareUpload(new List<SoftwareUpload.Unit> { new SoftwareUpload.Unit(Lan.D.Serial, Lan.D.Address.ToString(), true, new List<string> { TempFile("empty.bin", 0) }) });
            upload.StateUpdated += run.Update;
            upload.RunEnded += run.Done;
            run.Start(upload.StartUpload);
            Assert.Equal("Uploading file... failed (Empty package)", run.States[Lan.D.Serial]);
        }

        [Fact]
        public void EntitlementUploadWritesFilesAndRebootsUnit()
        {
            string ent = TempFile(Lan.B.Serial + ".ent", 200);
            int entitlements = Lan.B.Entitlements.Count, reboots = Lan.B.Reboots;
            Run run = new Run();
            // B gets a local file, D an empty list with true, and the third entry an address
            // nothing answers on, so only B can complete.
            EntitlementUpload upload = new EntitlementUpload(new List<EntitlementUpload.Unit>
            {
                new EntitlementUpload.Unit(Lan.B.Serial, Lan.B.Address.ToString(), false, new List<string> { ent }),
                new EntitlementUpload.Unit(Lan.D.Serial, Lan.D.Address.ToString(), true, new List<string>()),
                new EntitlementUpload.Unit("1190000000000098", "127.0.0.98", false, new List<string> { ent }),
            });
            upload.StateUpdated += run.Update;
            upload.RunEnded += run.Done;
            run.Start(upload.StartUpload);

            Assert.Equal("Complete", run.States[Lan.B.Serial]);
            // The stored entitlement matches the file byte for byte.
            Assert.Equal(File.ReadAllBytes(ent), Lan.B.Entitlements[entitlements]);
            Assert.Equal(reboots + 1, Lan.B.Reboots);
            // the licence server cannot be reached from the private network
            Assert.Equal("Reading from server... failed!", run.States[Lan.D.Serial]);
            Assert.Equal("Verifying serial... failed!", run.States["1190000000000098"]);
        }

        [Fact]
        public void MaintenanceRebootsUnitsShownInUploadLog()
        {
            int rebootsA = Lan.A.Reboots, rebootsB = Lan.B.Reboots;
            UploadLog log = new UploadLog();
            List<Maintenance.Unit> units = new List<Maintenance.Unit>();
            foreach (UnitStandIn.Unit unit in new[] { Lan.A, Lan.B })
            {
                units.Add(new Maintenance.Unit(unit.Serial, unit.Address.ToString()));
                log.AddItem(unit.Serial, unit.Address.ToString());
            }

            // joined as MainForm joins them; the run may end before the dialog shows
            Maintenance maintenance = new Maintenance(units);
            maintenance.RunEnded += new Maintenance.RunEndedEventHandler(log.ProgressDone);
            maintenance.StateUpdated += new Maintenance.StateUpdatedEventHandler(log.UpdateState);
            // RunEnded comes on a worker thread, so closing goes through BeginInvoke onto the
            // log's UI thread; ShowDialog returns once the log is closed.
            maintenance.RunEnded += s => log.BeginInvoke(new Action(log.Close));
            maintenance.StartReboot();
            Thread.Sleep(500);
            log.SetCancelVisible(false);
            log.ShowDialog();

            ListView list = log.Controls.OfType<ListView>().Single();
            // Sub-item 2 of each row shows the last state reported for that unit.
            Assert.Equal(new[] { "Complete", "Complete" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
            Assert.Equal(rebootsA + 1, Lan.A.Reboots);
            Assert.Equal(rebootsB + 1, Lan.B.Reboots);
        }

        [Fact]
        public void SorterOrdersByColumnAndReverses()
        {
            ListView list = new ListView();
            Assert.NotEqual(IntPtr.Zero, list.Handle); // Mono's ListView sorts once it has a handle
            foreach (string ip in new[] { "127.0.0.3", "127.0.0.2", "127.0.0.4" })
                list.Items.Add(new ListViewItem(new[] { "s" + ip, ip }));
            DeviceListSorter sorter = new DeviceListSorter();
            list.ListViewItemSorter = sorter;

            // as MainForm's column click: a new column first, then the same again
            sorter.ByColumn = 1;
            list.Sorting = SortOrder.Ascending;
            list.Sort();
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            Assert.Equal(1, sorter.LastSort);
            // Sorting the same column again with Descending reverses the order.
            list.Sorting = SortOrder.Descending;
            list.Sort();
            Assert.Equal(new[] { "127.0.0.4", "127.0.0.3", "127.0.0.2" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
        }
    }
}
