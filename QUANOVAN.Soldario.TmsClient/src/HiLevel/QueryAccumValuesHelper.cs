using QUANOVAN.Soldario.TmsClient.Wraps;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public class QueryAccumValuesHelper : QueryValuesHelper<TAccumPointRaw>
    {
        public QueryAccumValuesHelper()
        {
            // Counter points; 32770 matches TM_ACCUM.
            TagType = 32770;
        }
    }
}
