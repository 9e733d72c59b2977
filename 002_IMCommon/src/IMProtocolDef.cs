/*
 * Defines the protocol ids, the protocol version and the account statuses, plus the account
 * verification request, which writes its own fields after the common IMProtocolHead fields.
 */
namespace IM.Common
{
    public enum IMProtocolDef
    {
        /// <summary>
        /// Every IMProtocolHead constructor stores this value in wVersion.
        /// </summary>
        im_version = 10,                    //版本号

        im_c2s_account_verify = 11,         //账号->验证账号
        im_s2c_account_verify_result = 12,  //验证结果->账号
    }

    public enum IMAccountStatus
    {
        im_status_online = 1,    //在线
        im_status_hidden,        //隐私
        im_status_leave,         //离开
        im_status_busy,          //忙碌
        im_status_offline,       //离线
        im_status_notrouble,     //请勿打扰
    }

    public class c2s_account_verify : IMProtocolHead
    {
        public string szAccount;
        public string szPassword;
        public byte uAccountStatus; //账号状态

        /// <summary>
        /// New requests default to online status with empty strings and already carry their
        /// protocol id in the header.
        /// </summary>
        public c2s_account_verify()
        {
            uAccountStatus = (byte)IMAccountStatus.im_status_online;

            szPassword = string.Empty;
            szAccount = string.Empty;

            ProtocolId = (ushort)IMProtocolDef.im_c2s_account_verify;
        }

        override public void Load(ref System.IO.BinaryReader reader)
        {
            base.Load(ref reader);
            // Must mirror Save exactly: header, a 32-byte account field, a 64-byte password field,
            // then one status byte, 105 bytes in all.
            szAccount = IMSerial.ReadString(ref reader, 32);
            szPassword = IMSerial.ReadString(ref reader, 64);
            uAccountStatus = reader.ReadByte();
        }

        override public void Save(ref System.IO.BinaryWriter writer)
        {
            base.Save(ref writer);
            IMSerial.WriteString(ref writer, ref szAccount, 32);
            IMSerial.WriteString(ref writer, ref szPassword, 64);
            writer.Write(uAccountStatus);
        }
    }
}
