using System;
using System.Collections.Generic;
using System.Threading;

namespace OBLARIA.MellaLix
{
    public class Maintenance
    {
        // unit definitions
        public class Unit
        {
            String serial;
            String ip;

            public Unit(String serial, String ip)
            {
                this.serial = serial;
                this.ip = ip;
            }

            public String Serial
            {
                get
                {
                    return serial;
                }
            }

            public String IP
            {
                get
                {
                    return ip;
                }
            }
        }

        private List<Unit> units = new List<Unit>();

        // thread synchronization
        Mutex globalDataMutex = new Mutex();

        private int runningThreads = 0;

        /**
         * Definition of event handling
         */
        public delegate void RunEndedEventHandler(object sender);

        public delegate void StateUpdatedEventHandler(object sender, UploadLog.StateUpdatedEvtArgs e);

        /**
         * Events supported by this class
         */
        public event RunEndedEventHandler RunEnded;
        public event StateUpdatedEventHandler StateUpdated;

        /**
         * sets the list of units to reboot
         */
        public Maintenance(List<Unit> units)
        {
            this.units = units;
        }

        /**
         * queues one reboot per unit on the thread pool
         */
        public void StartReboot()
        {
            // Hold the mutex while queuing so that no finished reboot can bring runningThreads to
            // zero and raise RunEnded before every unit is counted. Workers block at their own
            // WaitOne until this loop releases it.
            globalDataMutex.WaitOne();

            foreach (Unit unit in this.units)
            {
                runningThreads++;
                ThreadPool.QueueUserWorkItem(RebootUnit, unit);
            }

            globalDataMutex.ReleaseMutex();
        }

        /**
         * The callback for the thread. The reboot is done here
         */
        private void RebootUnit(Object param)
        {
            // param is the Unit that StartReboot queued.
            Unit unit = (Unit)param;

            // progress update
            StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Rebooting unit...", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));

            UnitConfig.RebootUnit(unit.Serial, unit.IP);

            // progress update
            StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Complete", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));

            // the last unit ends the run
            globalDataMutex.WaitOne();

            this.runningThreads--;
            // An empty unit list queues nothing, so RunEnded is never raised. Otherwise only the
            // last worker to finish raises it, once, while still holding the mutex.
            if (this.runningThreads == 0)
            {
                RunEnded(this);
            }

            globalDataMutex.ReleaseMutex();
        }
    }
}
