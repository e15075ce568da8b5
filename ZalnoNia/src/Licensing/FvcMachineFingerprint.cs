using System;
using System.Security.Cryptography;
using System.Text;

namespace ZalnoNia.Licensing
{
    /// <summary>Identifies this computer to the licence server (a seat is one machine id).</summary>
    public class FvcMachineFingerprint
    {
        public string MachineId { get; }

        public FvcMachineFingerprint()
        {
            string source = Environment.MachineName + "|" + Environment.OSVersion.VersionString + "|" + Environment.ProcessorCount;
            MachineId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
        }
    }
}
