/*
 * Carries the server's reply to an account check: the account's profile fields plus a numeric
 * result code, read from and written to a binary stream in one fixed field order. The constructor
 * calls Init, which sets the protocol id and blank defaults. Load and Save each handle the base
 * head first, then walk the fields in the same order. Each string goes through IMSerial with its
 * own width argument, so both ends must agree on order and widths.
 */
#region

using System.IO;

#endregion

namespace IM.Common
{
    /// <summary>
    /// 校验账户返回，不论成功与否，都会打包发送回客户端
    /// </summary>
    public class s2c_account_verify_result : IMProtocolHead
    {
        public string szAccount; //账户
        public string szPetName; //昵称	
        public int nGrade;       //等级
        public string szLastLoginIP; //最后一次登陆ip
        public string szMotto; //座右铭
        public byte bSex;       //性别 男 女
        public int nYear;           //出生年 
        public byte bMonth;         //出生月
        public byte bDay;           //出生天
        public byte bAge;           //实际年龄
        public string szXiaoSheng; //小生肖
        public string szStar;       //星座
        public string szBlood;      //血型
        public string szCountry;    //国家
        public string szProvince;   //省份
        public string szCity;       //所在城市
        public int nVerifyResult;

        public s2c_account_verify_result()
        {
            Init();
        }

        public void Init()
        {
            // Init sets the id itself, so calling Init again to reset an instance also restores
            // its message type.
            ProtocolId = (ushort)IMProtocolDef.im_s2c_account_verify_result;
            szAccount = string.Empty;
            szPetName = string.Empty;
            nGrade = 0;
            szLastLoginIP = string.Empty;
            szMotto = string.Empty;
            bSex = 0;
            nYear = 0;
            bMonth = 0;
            bDay = 0;
            bAge = 0;
            szXiaoSheng = string.Empty;
            szStar = string.Empty;
            szBlood = string.Empty;
            szCountry = string.Empty;
            szProvince = string.Empty;
            szCity = string.Empty;
            // Starts at -1 rather than 0, so an instance never loaded or assigned holds a value
            // apart from the zero defaults of the other numbers.
            nVerifyResult = -1;
        }

        public override void Load(ref  BinaryReader reader)
        {
            base.Load(ref reader);
            // The width passed for each string must equal the one Save uses for that field;
            // changing a width or order on one side only shifts every later field, e.g. a wrong 32
            // here misreads nGrade and all that follows.
            szAccount = IMSerial.ReadString(ref reader,32);
            szPetName = IMSerial.ReadString(ref reader,32);
            nGrade =reader.ReadInt32();
            szLastLoginIP = IMSerial.ReadString(ref reader,20);
            szMotto = IMSerial.ReadString(ref reader,128);
            bSex = reader.ReadByte();
            nYear = reader.ReadInt32();
            bMonth =reader.ReadByte();
            bDay = reader.ReadByte();
            bAge = reader.ReadByte();
            szXiaoSheng = IMSerial.ReadString(ref reader,2);
            szStar = IMSerial.ReadString(ref reader,10);
            szBlood = IMSerial.ReadString(ref reader,4);
            szCountry = IMSerial.ReadString(ref reader,20);
            szProvince = IMSerial.ReadString(ref reader,20);
            szCity = IMSerial.ReadString(ref reader,20);
            nVerifyResult = reader.ReadInt32();
        }

        public override void Save(ref BinaryWriter writer)
        {
            base.Save(ref writer);
            IMSerial.WriteString(ref writer,ref szAccount,32);
            IMSerial.WriteString(ref writer, ref szPetName, 32);
            writer.Write(nGrade);
            IMSerial.WriteString(ref writer, ref szLastLoginIP, 20);
            IMSerial.WriteString(ref writer, ref szMotto, 128);
            writer.Write(bSex);
            writer.Write(nYear);
            writer.Write(bMonth);
            writer.Write(bDay);
            writer.Write(bAge);
            IMSerial.WriteString(ref writer,ref szXiaoSheng,2);
            IMSerial.WriteString(ref writer, ref szStar, 10);
            IMSerial.WriteString(ref writer, ref szBlood, 4);
            IMSerial.WriteString(ref writer, ref szCountry, 20);
            IMSerial.WriteString(ref writer, ref szProvince, 20);
            IMSerial.WriteString(ref writer, ref szCity, 20);
            // The result code is the last field, so a reader reaches it only after consuming every
            // profile field before it.
            writer.Write(nVerifyResult);
        }
    }

    
}
