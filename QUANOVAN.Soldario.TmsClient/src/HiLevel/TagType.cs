/*
 * Tag kinds; Fns maps TS, TIT and TII to status, analog and accumulator objects.
 */
namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public enum TagType
    {
        Undefined = 0,
        TS = 1,
        TIT = 2,
        TII = 3,
        Any = 4,
    }
}
