/*
 * Six item filters numbered one to six, so zero names no member.
 */
namespace FenvaRen.DA.Screens.MyBooks
{
    public enum getTypeEnum
    {
        AllItems = 1,
        NotRead = 2,
        RecentlyRead = 3,
        RecentlyAdded = 4,
        Downloaded = 5,
        Expired = 6
    }
}
