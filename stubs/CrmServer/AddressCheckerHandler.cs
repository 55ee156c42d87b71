// Stand-in for the address-checker web service that WebAddressChecker calls: each call goes to the
// address engine through the library's AddressChecker in native mode (plain sessions; no login).
using System.Linq;
using beltavia.garmebex.AC;

namespace CrmServer
{
    internal sealed class AddressCheckerHandler
    {
        public AddressCheckerHandler(string iniPath)
        {
            AddressChecker.Initialize(iniPath);
        }

        public void CheckCredentials()
        {
        }

        public int CreateSession()
        {
            int session;
            AddressChecker.CreateSession(out session);
            return session;
        }

        public void CloseSession(int session)
        {
            AddressChecker.CloseSession(session);
        }

        public int GetToleranceLevel(int session)
        {
            EQACToleranceLevel level;
            AddressChecker.GetToleranceLevel(session, out level);
            return (int)level;
        }

        public void SetToleranceLevel(int session, int toleranceLevel)
        {
            AddressChecker.SetToleranceLevel(session, (EQACToleranceLevel)toleranceLevel);
        }

        public QACWSAddressAndStatus CheckAddress(int session, QACADDRESS address)
        {
            QACADDRESS result;
            EQACStatus status;
            AddressChecker.CheckAddress(session, address, out result, out status);
            return new QACWSAddressAndStatus { Address = result, Status = (int)status };
        }

        public QACWSAddressCountAndStatus CheckWildcardAddress(int session, QACADDRESS address)
        {
            int count;
            EQACStatus status;
            AddressChecker.CheckWildcardAddress(session, ref address, out count, out status);
            return new QACWSAddressCountAndStatus { AddressesCount = count, Status = (int)status };
        }

        public int GetSimilarAddressCount(int session)
        {
            int count;
            AddressChecker.GetSimilarAddressCount(session, out count);
            return count;
        }

        public QACWSAddressAndSimilarity[] GetSimilarAddresses(int session, int startIndex, int maxCount)
        {
            QACADDRESS[] addresses;
            int[] similarities;
            int count;
            AddressChecker.GetSimilarAddresses(session, out addresses, out similarities, startIndex, maxCount, out count);
            return Enumerable.Range(0, count).Select(i => new QACWSAddressAndSimilarity { Address = addresses[i], Similarity = similarities[i] }).ToArray();
        }
    }
}
