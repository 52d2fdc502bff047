using System;

namespace Mqtt_VALLELOR
{
    /// <summary>
    /// The 32-bit ids (written as decimal strings) that name the MQTT topics and fill TDSCmd's DstSUID/SrcSUID.
    /// Layout, high byte first: bits 31-24 level1, 23-16 level2, 15-8 level3 (the [role] ids of config.ini), 7-0 systemID.
    /// </summary>
    static class SerializeUid
    {
        /// <summary>The id of a subnet: the three level ids with systemID 0.</summary>
        public static string SerilizeString(uint level1, uint level2, uint level3)
        {
            return (level1 << 24 | level2 << 16 | level3 << 8).ToString();
        }

        /// <summary>The id of one system of the subnet <paramref name="levelUid"/>.</summary>
        public static string SerilizeString(string levelUid, systemID system)
        {
            return (Convert.ToUInt32(levelUid) | (uint)system).ToString();
        }
    }
}
