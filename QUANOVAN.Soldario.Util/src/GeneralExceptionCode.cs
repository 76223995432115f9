/*
 * Codes for general exceptions, with a distinct code for a cancelled dialog.
 */
namespace QUANOVAN.Soldario.Util
{
    public enum GeneralExceptionCode
    {
        Undefined,
        DialogCancel
    }
}
