/*
 * Result of comparing a stored object with an incoming one. The member comments say which update
 * each result requires.
 */
namespace GarroTra.Core.Model
{
    public enum CompareResultTypes
    {
        AllSame,            //完全相等。行为属性id全都相同，可以更新id字段(只有加密过程启用这个判断，未启用的情况下id都是空字符串)
        PropertyDifferent,  //id相同，对象属性不同。需要更新整个对象
        IDIsDifferent       //Id不相同，需要添加新的对象
    }
}
