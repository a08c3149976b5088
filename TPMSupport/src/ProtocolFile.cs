using System;
using System.Globalization;
using System.IO;

namespace TPMSupport
{
    /// <summary>
    /// Names of the files the TPM datalogger writes: "protocol_set_rep_yyyyMMddHHmmss.ext", for example
    /// "Walk_1_2_20240315093000.dat" for set 1, repetition 2 of protocol Walk.
    /// </summary>
    public static class ProtocolFile
    {
        public static bool ParseDataloggerFilename(string name, out string protocol, out int set, out int rep, out DateTime date)
        {
            protocol = null;
            set = 0;
            rep = 0;
            date = DateTime.MinValue;

            // The protocol name may itself hold '_', so the fields are taken from the right.
            string[] parts = Path.GetFileNameWithoutExtension(name).Split('_');
            if (parts.Length < 4)
                return false;
            int last = parts.Length - 1;
            if (!DateTime.TryParseExact(parts[last], "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
                !int.TryParse(parts[last - 1], out rep) ||
                !int.TryParse(parts[last - 2], out set))
            {
                return false;
            }
            protocol = string.Join("_", parts, 0, last - 2);
            return protocol.Length > 0;
        }
    }
}
