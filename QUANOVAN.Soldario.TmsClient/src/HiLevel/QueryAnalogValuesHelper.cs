using QUANOVAN.Soldario.TmsClient.Wraps;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public class QueryAnalogValuesHelper : QueryValuesHelper<TAnalogPointRaw>
    {
        public QueryAnalogValuesHelper()
        {
            // Analog points; 32769 matches TM_ANALOG.
            TagType = 32769;
        }
    }
}
