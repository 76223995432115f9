/*
 * Specializes QueryValuesHelper for status points by pairing the TStatusPoint record type with the
 * TM_STATUS object code.
 */
using QUANOVAN.Soldario.TmsClient.Wraps;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public class QueryStatusValuesHelper : QueryValuesHelper<TStatusPoint>
    {
        public QueryStatusValuesHelper()
        {
            // Status points.
            TagType = (ushort)TmObjectType.TM_STATUS;
        }
    }
}
