using QUANOVAN.Soldario.TmsClient.Wraps;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public class QueryStatusValuesHelper : QueryValuesHelper<TStatusPoint>
    {
        public QueryStatusValuesHelper()
        {
            // Status points; 32768 matches TM_STATUS.
            TagType = 32768;
        }
    }
}
