using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using DALRIVIO.LibCom;
using DALRIVIO.LibCom.Wrappers;
using System.Net.NetworkInformation;

namespace OBLARIA.MellaLix
{
    class UnitConfig
    {

        public static void SetStaticIP(string serial, IPAddress ip, IPAddress netmask, IPAddress gateway)
        {
            byte[] res;
            byte[] buffer = new byte[12];
            byte[] serialbcd = new byte[8];
            BCD.String2BCD(serial, serialbcd, 0);
            // The buffer holds the IP at offset 0, the netmask at 4 and the gateway at 8. Only
            // 4-byte IPv4 addresses fit; a 16-byte IPv6 address makes CopyTo throw.
            ip.GetAddressBytes().CopyTo(buffer, 0);
            netmask.GetAddressBytes().CopyTo(buffer, 4);
            gateway.GetAddressBytes().CopyTo(buffer, 8);
            ComUDP com = new ComUDP("255.255.255.255", serialbcd);
            // Setters pass false as the last argument and ignore res. Getters pass true and read
            // the reply from res.
            com.Command(302, 0, buffer, 0, buffer.Length, out res, false);
        }

        public static void GetStaticIP(string serial, out IPAddress ip, out IPAddress netmask, out IPAddress gateway)
        {
            byte[] res = null;
            byte[] serialbcd = new byte[8];
            byte[] ipbuffer = new byte[4];
            byte[] maskbuffer = new byte[4];
            byte[] gatewaybuffer = new byte[4];
            BCD.String2BCD(serial, serialbcd, 0);
            ComUDP com = new ComUDP("255.255.255.255", serialbcd);
            com.Timeout = 1000;
            com.Command(302, 0, null, 0, 0, out res, true);
            // If there is no reply, or it is not exactly 12 bytes, all three outputs are null, so
            // callers must check ip for null.
            if ((res != null) && (res.Length == 12))
            {
                Buffer.BlockCopy(res, 0, ipbuffer, 0, 4);
                Buffer.BlockCopy(res, 4, maskbuffer, 0, 4);
                Buffer.BlockCopy(res, 8, gatewaybuffer, 0, 4);
                ip = new IPAddress(ipbuffer);
                netmask = new IPAddress(maskbuffer);
                gateway = new IPAddress(gatewaybuffer);
            }
            else
            {
                ip = null;
                netmask = null;
                gateway = null;
            }

        }

        public static void SetDynamicIP(string serial)
        {
            byte[] res;
            byte[] buffer = new byte[1];
            byte[] serialbcd = new byte[8];
            BCD.String2BCD(serial, serialbcd, 0);
            buffer[0] = 0x01;
            ComUDP com = new ComUDP("255.255.255.255", serialbcd);
            com.Command(302, 1, buffer, 0, buffer.Length, out res, false);
        }

        public static void GetDynamicIP(String serial, out Boolean dynamicIP)
        {
            byte[] res = null;
            byte[] serialbcd = new byte[8];
            BCD.String2BCD(serial, serialbcd, 0);
            ComUDP com = new ComUDP("255.255.255.255", serialbcd);
            com.Timeout = 1000;
            com.Command(302, 1, null, 0, 0, out res, true);
            // False results from no reply, a reply of the wrong length, or any byte other than
            // 0x01, so false cannot tell a static unit from one that did not answer.
            if ((res != null) && (res.Length == 1))
            {
                if (res[0] == 0x01)
                {
                    dynamicIP = true;
                }
                else
                {
                    dynamicIP = false;
                }
            }
            else
            {
                dynamicIP = false;
            }
        }

        public static void SetUnitInfo(String serial, String name, String location, String description)
        {
            byte[] serialbcd = new byte[8];
            BCD.String2BCD(serial, serialbcd, 0);
            Com com = new ComUDP("255.255.255.255", serialbcd);
            // Paths 1/12, 1/13 and 1/14 hold name, location and description, the same paths
            // GetUnitInfo reads back.
            Registry.RegistryPath rp = new Registry.RegistryPath(1, 12);
            Registry.WriteString(com, rp, name);
            rp = new Registry.RegistryPath(1, 13);
            Registry.WriteString(com, rp, location);
            rp = new Registry.RegistryPath(1, 14);
            Registry.WriteString(com, rp, description);
        }

        public static bool GetUnitInfo(String serial, out String name, out String location, out String description)
        {
            byte[] serialbcd = new byte[8];
            BCD.String2BCD(serial, serialbcd, 0);
            name = null;
            location = null;
            description = null;
            Registry.RegistryPath rp;
            Com com = new ComUDP("255.255.255.255", serialbcd);
            com.Timeout = 1000;
            rp = new Registry.RegistryPath(1, 12);
            name = Registry.ReadString(com, rp);
            rp = new Registry.RegistryPath(1, 13);
            location = Registry.ReadString(com, rp);
            rp = new Registry.RegistryPath(1, 14);
            description = Registry.ReadString(com, rp);
            // Returns true no matter what the three reads produced.
            return true;
        }

        public static void RebootUnit(string serial, string ipaddress)
        {
            String str = "";

            // The first three characters of the serial pick the reset page. For example, a serial
            // beginning "042" or "035" uses info.html?doreset=1, and any other serial uses
            // reboot.html. A serial shorter than three characters makes Substring throw.
            switch (serial.Substring(0, 3))
            {
                case "035":
                case "042":
                    str = "http://" + ipaddress + "/info.html?doreset=1";
                    break;
                default:
                    str = "http://" + ipaddress + "/reboot.html";
                    break;
            }

            System.Net.WebRequest Req = System.Net.WebRequest.Create(str);
            // The timeout is 5000 ms. A timeout or any other error from the request is caught and
            // discarded, so the caller cannot tell whether the reboot reached the unit.
            Req.Timeout = 5000;
            try
            {
                Req.GetResponse().Close();
            }
            catch (Exception) { }
        }
    }
}
