/*
 * Holds dialog data in two shapes: typed QACADDRESS fields with a status, or string-keyed
 * dictionaries, one per address.
 */
using System.Collections.Generic;

namespace beltavia.garmebex.AC
{
    public class ACDialogParam
    {
        public EQACStatus CheckStatus;
        public QACADDRESS InputAddress;
        public QACADDRESS[] ResultAddresses;
    }

    public class DCDialogParam
    {
        public Dictionary<string, string> InputAddress;
        public Dictionary<string, string>[] ResultAddresses;
    }
}
