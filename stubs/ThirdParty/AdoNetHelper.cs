// Stand-in for FastSerializer's AdoNetHelper, which NuGet does not serve: the members
// DatasetSerializer calls, writing DataSets and DataTables as XML with their schema.
using System.Data;
using System.IO;

namespace FastSerializer
{
    public static class AdoNetHelper
    {
        public static byte[] SerializeDataSet(DataSet dataSet)
        {
            using (var stream = new MemoryStream())
            {
                dataSet.WriteXml(stream, XmlWriteMode.WriteSchema);
                return stream.ToArray();
            }
        }

        public static DataSet DeserializeDataSet(byte[] bytes)
        {
            var dataSet = new DataSet();
            dataSet.ReadXml(new MemoryStream(bytes), XmlReadMode.ReadSchema);
            return dataSet;
        }

        public static byte[] SerializeDataTable(DataTable dataTable)
        {
            using (var stream = new MemoryStream())
            {
                dataTable.WriteXml(stream, XmlWriteMode.WriteSchema);
                return stream.ToArray();
            }
        }

        public static DataTable DeserializeDataTable(byte[] bytes)
        {
            var dataTable = new DataTable();
            dataTable.ReadXml(new MemoryStream(bytes));
            return dataTable;
        }
    }
}
