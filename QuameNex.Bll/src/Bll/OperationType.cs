/*
 * Operation kinds numbered 1 to 7; no member has the value 0.
 */
namespace QuameNex.Bll
{
    public enum OperationType
    {
        Add = 1,
        Update = 2,
        Delete = 3,
        Select = 4,
        Login = 5,
        LoginOut = 6,
        Other = 7
    }
}
