/*
 * Specializes QueryValuesHelper for analog points by pairing the raw analog record type with the
 * TM_ANALOG object code.
 */
using QUANOVAN.Soldario.TmsClient.Wraps;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public class QueryAnalogValuesHelper : QueryValuesHelper<TAnalogPointRaw>
    {
        public QueryAnalogValuesHelper()
        {
            // Analog points.
            TagType = (ushort)TmObjectType.TM_ANALOG;
        }
    }
}
