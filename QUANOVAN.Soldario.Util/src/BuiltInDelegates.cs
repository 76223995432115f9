/*
 * Declares general delegate types for parameterless actions, two-argument actions, enum titles and
 * string messages.
 */
namespace QUANOVAN.Soldario.Util
{
    public delegate void SimpleAction();
    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);
    public delegate string EnumTitleGetter(System.Enum pValue);
    public delegate void SendStringDelegate(string pMessage);
}
