/*
 * Numeric codes shared across the protocol: account states, result codes, and the version and
 * message ids written into each header.
 */
namespace IM.Common
{
    public enum IMAccountStatus
    {
        im_status_online = 1,
        im_status_hidden = 2,
        im_status_leave = 3,
        im_status_busy = 4,
        im_status_offline = 5,
        im_status_notrouble = 6,
    }

    public enum IMResult
    {
        im_success = 1,
        err_im_full = 1001,
        err_im_account_or_pwd = 1002,        
    }

    public enum IMProtocolDef
    {
        im_version = 10,
        im_c2s_account_verify = 11,
        /// <summary>
        /// Takes the implicit value 12.
        /// </summary>
        im_s2c_account_verify_result,
    }
}
