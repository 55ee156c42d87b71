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

        public QACEXTENDEDDATA GetExtendedData(int session)
        {
            QACEXTENDEDDATA data;
            AddressChecker.GetExtendedData(session, out data);
            return data;
        }

        public void ShiftAddress(int session, int takeFromIndex, int insertBeforeIndex)
        {
            AddressChecker.ShiftAddress(session, takeFromIndex, insertBeforeIndex);
        }

        public QACWSUserData[] GetUserData(int session, int startIndex, int maxCount)
        {
            QACCITYUSERDATA[] city;
            QACZIPCITYUSERDATA[] zip;
            QACSTREETUSERDATA[] street;
            int count;
            AddressChecker.GetUserData(session, out city, out zip, out street, startIndex, maxCount, out count);
            return Enumerable.Range(0, count).Select(i => new QACWSUserData { CityData = city[i], ZIPCityData = zip[i], StreetData = street[i] }).ToArray();
        }

        public int GetCompanyCount(int session, int addressIndex)
        {
            int count;
            AddressChecker.GetCompanyCount(session, addressIndex, out count);
            return count;
        }

        public QACCOMPANYDATA[] GetCompanyData(int session, int addressIndex, int companyStartIndex, int maxCount)
        {
            QACCOMPANYDATA[] data;
            int count;
            AddressChecker.GetCompanyData(session, addressIndex, out data, companyStartIndex, maxCount, out count);
            return data.Take(count).ToArray();
        }

        public QACADDRESS ConvertAddressCP(QACADDRESS address, int targetCodePage)
        {
            QACADDRESS result;
            AddressChecker.ConvertAddressCP(ref address, out result, (beltavia.garmebex.EQATCodePage)targetCodePage);
            return result;
        }

        public QACWSPostalData GetPostalData(int session)
        {
            var p = new QACWSPostalData();
            AddressChecker.GetPostalData(session, out p.PostalCode, out p.PackagesCenter, out p.LettersCenter, out p.DiscountRegion);
            return p;
        }

        public int GetDatabaseCount()
        {
            int count;
            AddressChecker.GetDatabaseCount(out count);
            return count;
        }

        public QACDATABASEINFO[] GetDatabaseInfo(int startIndex, int maxCount)
        {
            QACDATABASEINFO[] info;
            int count;
            AddressChecker.GetDatabaseInfo(out info, startIndex, maxCount, out count);
            return info.Take(count).ToArray();
        }

        public QACWSCodeAndParity DEUCalcLeitcode(string zip, int streetCode, int houseNo, int productCode)
        {
            var c = new QACWSCodeAndParity();
            AddressChecker.DEUCalcLeitcode(zip, streetCode, houseNo, productCode, out c.Code, out c.Parity);
            return c;
        }

        public QACWSCodeAndParity DEUCalcIdentcode(int customerID, int seqNum)
        {
            var c = new QACWSCodeAndParity();
            AddressChecker.DEUCalcIdentcode(customerID, seqNum, out c.Code, out c.Parity);
            return c;
        }
    }
}
