/*
 * Specializes QueryValuesHelper for counter points by pairing the raw accumulator record type with
 * the TM_ACCUM object code.
 */
using QUANOVAN.Soldario.TmsClient.Wraps;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public class QueryAccumValuesHelper : QueryValuesHelper<TAccumPointRaw>
    {
        public QueryAccumValuesHelper()
        {
            // Counter points.
            TagType = (ushort)TmObjectType.TM_ACCUM;
        }
    }
}
