/*
 * Holds the section, table, item and registry names that locate one entry; the constructor sets
 * all four, and the public fields remain reassignable.
 */
namespace Evritra.TELREVEX.IA.IA
{
    public class VPDType
    {
        public string SectionName = null;
        public string TableName = null;
        public string ItemName = null;
        public string RegistryName = null;

        public VPDType(string strSectionName, string strTableName, string strItemName, string strRegistryName)
        {
            SectionName = strSectionName;
            TableName = strTableName;
            ItemName = strItemName;
            RegistryName = strRegistryName;
        }
    }
}
