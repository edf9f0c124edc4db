/*
 * Extension methods turn a DataSet or DataTable into a byte array and back, each passing straight
 * through to a FastSerializer AdoNetHelper call; the set and table forms use separate helper
 * calls.
 */
using System.Data;
using FastSerializer;

namespace SerializeHelper
{
    public static class DatasetSerializer
    {
        public static byte[] SerializeToBinaryByteArray(this DataSet dataSet)
        {
            return AdoNetHelper.SerializeDataSet(dataSet);
        }

        public static byte[] SerializeToBinaryByteArray(this DataTable dataSet)
        {
            return AdoNetHelper.SerializeDataTable(dataSet);
        }

        public static DataSet DeserializeToDataSet(this byte[] bytes)
        {
            return AdoNetHelper.DeserializeDataSet(bytes);
        }

        public static DataTable DeserializeToDataTable(this byte[] bytes)
        {
            return AdoNetHelper.DeserializeDataTable(bytes);
        }
    }
}
