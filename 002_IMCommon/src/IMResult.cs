/*
 * Result codes for operations: zero is success, one is a full list.
 */
namespace IM.Common
{
    public enum IMResult
    {
        im_success = 0, //操作成功
        im_full,        //列表已满
    }

}
