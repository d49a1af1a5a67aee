/*
 * Builds and parses frames made of a fixed 9-byte header, optionally followed by a payload, all
 * held in the single array m_pBuffer. Bytes 0-3 pack a 4-bit scope, an 8-bit type value split
 * across two nibbles, and a 20-bit parameter ID. Bytes 4-7 hold either an inline value of up to 4
 * bytes or the little-endian payload size, and byte 8 is the XOR of bytes 0-7. The SetAs methods
 * resize the array through adjust_buffer, and every setter recomputes byte 8 last. Incoming
 * headers go through SetFromHeader, which checks byte 8 and grows the array to the announced
 * payload size.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace eve
{
    /// <summary>
    /// Keeps one frame in m_pBuffer, whose length is never below the 9-byte header; any payload
    /// starts at offset 9.
    /// </summary>
    public class syvelinEdenFrame : syvelinIEdenFrame
    {
        #region public static func
        /// <summary>
        /// Joins two bytes with l as the low byte, e.g. l=0x34, h=0x12 gives 0x1234.
        /// </summary>
        public static UInt16 SYVELIN_MAKEWORD(byte l, byte h)
        {
            return (UInt16)(((byte)(l & 0xff))
                | ((byte)(h & 0xff)) << 8);
        }
        /// <summary>
        /// Joins two words with l as the low half, e.g. l=0x5678, h=0x1234 gives 0x12345678.
        /// </summary>
        public static UInt32 SYVELIN_MAKEDWORD(UInt16 l, UInt16 h)
        {
            return (UInt32)((l & 0xffff)
                | ((UInt16)(h & 0xffff)) << 16);
        }
        /// <summary>
        /// XORs header bytes 0-7, so p8 must hold at least 8 bytes; an all-zero header gives 0.
        /// </summary>
        public static byte SYVELIN_EDEN_FRAME_GET_CHK(byte[] p8)
        {
            return (byte)(p8[0] ^ p8[1] ^ p8[2] ^ p8[3] ^ p8[4] ^ p8[5] ^ p8[6] ^ p8[7]);
        }
        /// <summary>
        /// The scope is the low nibble of byte 0, e.g. 0xA3 gives 0x3.
        /// </summary>
        public static byte SYVELIN_EDEN_FRAME_GET_FRAMESCOPE(byte byte0)
        {
            return (byte)(byte0 & 0x0f);
        }
        /// <summary>
        /// Takes the low nibble of the type from the high nibble of byte 0 and its high nibble from
        /// the low nibble of byte 1, e.g. byte0=0xA3, byte1=0x05 gives 0x5A.
        /// </summary>
        public static byte SYVELIN_EDEN_FRAME_GET_TYPEVALUE(byte byte0, byte byte1)
        {
            return (byte)((byte)((byte0 >> 4) & 0x0f) | (byte)((byte1 & 0x0f) << 4));
        }
        /// <summary>
        /// Forms a 20-bit ID: byte 1's high nibble gives bits 0-3, and bytes 2 and 3 give bits
        /// 4-19, e.g. byte1=0x5B, byte2=0x34, byte3=0x12 gives (0x1234 &lt;&lt; 4) | 0x5 = 0x12345.
        /// </summary>
        public static UInt32 SYVELIN_EDEN_FRAME_GET_PARAMETERID(byte byte1, byte byte2, byte byte3)
        {
            return (UInt32)((UInt32)(SYVELIN_MAKEWORD(byte2, byte3) << 4) | (UInt32)(byte1 >> 4)) & 0x000fffff;
        }
        /// <summary>
        /// Reads bytes 4-7 as one little-endian 32-bit value, e.g. 03 00 00 00 gives 3.
        /// </summary>
        public static UInt32 SYVELIN_EDEN_FRAME_GET_DATASIZE(byte byte4, byte byte5, byte byte6, byte byte7)
        {
            return SYVELIN_MAKEDWORD(SYVELIN_MAKEWORD(byte4, byte5), SYVELIN_MAKEWORD(byte6, byte7));
        }
        /// <summary>
        /// Header: 'byte4, byte5, byte6, byte7'二进制数据对应的是整数值，代表帧的数据内容字节数，取值范围为[0, 2^32 - 1 -9]。
        /// Bit/EVE: 'byte4, byte5, byte6, byte7'二进制数据对应的是整数值，代表帧的"Real EVE"值。
        /// Real-EVE: "Real EVE"值用于表达"2^32 + 与类型值对应的取值范围”。
        /// </summary>
        public static bool IsSmallFrame(byte typeValue)
        {
            // The listed types keep their value inline in bytes 4-7, so no payload follows the
            // header; Double, CharString, BinaryData and any unlisted value return false.
            bool b = false;
            switch ((syvelinEValue)(typeValue))
            {
                case syvelinEValue.UnKnown:
                case syvelinEValue.Bool:
                case syvelinEValue.Char:
                case syvelinEValue.UChar:
                case syvelinEValue.Short:
                case syvelinEValue.UShort:
                case syvelinEValue.Int:
                case syvelinEValue.UInt:
                case syvelinEValue.Long:
                case syvelinEValue.ULong:
                case syvelinEValue.Float:
                    b = true;
                    break;
                default:
                    break;
            }
            return b;
        }
        #endregion
        /// <summary>
        /// 生成9字节数据
        /// </summary>
        public syvelinEdenFrame()
        {
            // The field starts at 9 bytes, so this zeroes it in place, and the XOR of eight zero
            // bytes stores 0 in byte 8.
            reset_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void Reset() { reset_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE); m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer); }
        /// <summary>
        /// Compares the 20-bit parameter ID, not the type value, against the command number.
        /// </summary>
        public bool IsCommand(syvelinEEveCommand eCmdType) { return (GetParameterID() == (UInt32)(eCmdType)) ? true : false; }
        public bool IsScope(syvelinEProtocolDataFrameScope eScopeType) { return (GetFrameScope() == (byte)(eScopeType)) ? true : false; }
        public int SetFromHeader(byte[] p9bytes)
        {
            // Returns 0 on success, 1 when the input is not exactly 9 bytes (buffer untouched), 2
            // on a checksum mismatch (the rejected bytes stay in the buffer) and 3 when the
            // declared payload size is too large to allocate.
            int ret = 0;
            if (p9bytes.Length == SYVELIN_EDEN_FRAM_HEADER_SIZE)
            {
                // Shrinks any previous, longer frame back to 9 bytes before the copy, so no stale
                // payload survives.
                reset_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
                Buffer.BlockCopy(p9bytes, 0, m_pBuffer, 0, (int)SYVELIN_EDEN_FRAM_HEADER_SIZE);
                if (!HasValidCHK())
                {
                    Console.WriteLine("[Invalid Checksum][" + DumpFrameToString() + "]");
                    return 2;
                }
                // For payload-carrying types this grows the buffer to 9 plus the size in bytes
                // 4-7, with the payload area zero-filled.
                if (!reinterpret_frame())
                    return 3;
            }
            else
                ret = 1;
            return ret;
        }
        public void SetFrameScope(byte type)
        {
            // Keeps the type nibble in the high half of byte 0 and replaces only the low 4 bits;
            // higher bits of type are dropped.
            m_pBuffer[0] = (byte)((byte)(type & 0x0f) | (byte)(m_pBuffer[0] & 0xF0));
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetTypeValue(byte type)
        {
            // The type's low nibble goes into byte 0's high half and its high nibble into byte 1's
            // low half, e.g. 0x5A sets 0xA0 in byte 0 and 0x05 in byte 1, leaving the scope and
            // parameter-ID bits as they were.
            m_pBuffer[0] = (byte)((byte)(m_pBuffer[0] & 0x0f) | (byte)(type << 4));
            m_pBuffer[1] = (byte)((byte)(m_pBuffer[1] & 0xF0) | (byte)(type >> 4));
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetParameterID(UInt32 prmID)
        {
            // BitConverter gives the bytes in host order; on little-endian hosts prmIDBytes[0] is
            // the lowest byte, as the shifts below assume.
            byte[] prmIDBytes = BitConverter.GetBytes(prmID); //4Bytes
            // Spreads 20 bits over the high nibble of byte 1 and all of bytes 2-3, e.g. 0x12345
            // gives byte1 high nibble 0x5, byte2 0x34 and byte3 0x12; bits above 19 are not
            // stored.
            m_pBuffer[1] = (byte)((byte)(m_pBuffer[1] & 0x0f) | (byte)(prmIDBytes[0] << 4));
            m_pBuffer[2] = (byte)((byte)(prmIDBytes[0] >> 4) | (byte)(prmIDBytes[1] << 4));
            m_pBuffer[3] = (byte)((byte)(prmIDBytes[1] >> 4) | (byte)(prmIDBytes[2] << 4));
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsData(byte[] pData)
        {
            // When the length changes, reset_buffer writes pData.Length into bytes 4-7 as the
            // payload size.
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE + (UInt32)(pData.Length));
            SetTypeValue((byte)(syvelinEValue.BinaryData));
            // An empty array on a buffer already 9 bytes long leaves adjust_buffer a no-op, so an
            // old inline value would remain in bytes 4-7 without this zeroing.
            if (pData.Length == 0)
                m_pBuffer[4] = m_pBuffer[5] = m_pBuffer[6] = m_pBuffer[7] = 0;
            Buffer.BlockCopy(pData, 0, m_pBuffer, (int)SYVELIN_EDEN_FRAM_HEADER_SIZE, pData.Length);
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsBool(bool val)
        {
            // Drops any payload; when the buffer is already 9 bytes nothing is cleared, which is
            // why bytes 5-7 are zeroed by hand below.
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.Bool));
            m_pBuffer[4] = (byte)((val == true) ? 1 : 0);
            m_pBuffer[5] = m_pBuffer[6] = m_pBuffer[7] = 0;
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsChar(char val)
        {
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.Char));
            // Only the low 8 bits of the UTF-16 char are kept, e.g. 'é' (0xE9) survives but a char
            // above 0xFF loses its high byte.
            m_pBuffer[4] = (byte)val;
            m_pBuffer[5] = m_pBuffer[6] = m_pBuffer[7] = 0;
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsUChar(byte val)
        {
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.UChar));
            m_pBuffer[4] = val;
            m_pBuffer[5] = m_pBuffer[6] = m_pBuffer[7] = 0;
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsShort(Int16 val)
        {
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.Short));
            // Stores the value little-endian in bytes 4-5, e.g. -2 (0xFFFE) gives FE FF.
            m_pBuffer[4] = (byte)(val & 0x00ff);
            m_pBuffer[5] = (byte)(val >> 8);
            m_pBuffer[6] = m_pBuffer[7] = 0;
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsUShort(UInt16 val)
        {
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.UShort));
            m_pBuffer[4] = (byte)(val & 0x00ff);
            m_pBuffer[5] = (byte)(val >> 8);
            m_pBuffer[6] = m_pBuffer[7] = 0;
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsInt(Int32 val)
        {
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.Int));
            // Stores the value little-endian in bytes 4-7, e.g. 0x01020304 gives 04 03 02 01.
            m_pBuffer[4] = (byte)(val & 0x000000ff);
            m_pBuffer[5] = (byte)(val >> 8);
            m_pBuffer[6] = (byte)(val >> 16);
            m_pBuffer[7] = (byte)(val >> 24);
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsUInt(UInt32 val)
        {
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.UInt));
            m_pBuffer[4] = (byte)(val & 0x000000ff);
            m_pBuffer[5] = (byte)(val >> 8);
            m_pBuffer[6] = (byte)(val >> 16);
            m_pBuffer[7] = (byte)(val >> 24);
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsLong(Int64 val)
        {
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.Long));
            m_pBuffer[4] = (byte)(val & 0x000000ff);
            m_pBuffer[5] = (byte)(val >> 8);
            m_pBuffer[6] = (byte)(val >> 16);
            m_pBuffer[7] = (byte)(val >> 24);
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsULong(UInt64 val)
        {
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.ULong));
            m_pBuffer[4] = (byte)(val & 0x000000ff);
            m_pBuffer[5] = (byte)(val >> 8);
            m_pBuffer[6] = (byte)(val >> 16);
            m_pBuffer[7] = (byte)(val >> 24);
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsFloat(float val)
        {
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE);
            SetTypeValue((byte)(syvelinEValue.Float));
            // BitConverter yields the 4 IEEE bytes in host order, copied as they are into bytes
            // 4-7.
            byte[] floatBytes = BitConverter.GetBytes(val);
            m_pBuffer[4] = floatBytes[0];
            m_pBuffer[5] = floatBytes[1];
            m_pBuffer[6] = floatBytes[2];
            m_pBuffer[7] = floatBytes[3];
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsDouble(double val)
        {
            // A double needs 8 bytes, so it travels as an 8-byte payload after the header, and
            // bytes 4-7 then hold the size 8.
            adjust_buffer(SYVELIN_EDEN_FRAM_HEADER_SIZE + 8);
            SetTypeValue((byte)(syvelinEValue.Double));
            byte[] valBytes = BitConverter.GetBytes(val);
            m_pBuffer[SYVELIN_EDEN_FRAM_HEADER_SIZE + 0] = valBytes[0];
            m_pBuffer[SYVELIN_EDEN_FRAM_HEADER_SIZE + 1] = valBytes[1];
            m_pBuffer[SYVELIN_EDEN_FRAM_HEADER_SIZE + 2] = valBytes[2];
            m_pBuffer[SYVELIN_EDEN_FRAM_HEADER_SIZE + 3] = valBytes[3];
            m_pBuffer[SYVELIN_EDEN_FRAM_HEADER_SIZE + 4] = valBytes[4];
            m_pBuffer[SYVELIN_EDEN_FRAM_HEADER_SIZE + 5] = valBytes[5];
            m_pBuffer[SYVELIN_EDEN_FRAM_HEADER_SIZE + 6] = valBytes[6];
            m_pBuffer[SYVELIN_EDEN_FRAM_HEADER_SIZE + 7] = valBytes[7];
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public void SetAsString(string str)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            // The terminating NUL is part of the payload, e.g. "ab" becomes 61 62 00 with size 3
            // and a 12-byte buffer; a null str concatenates to "\0", giving a one-byte payload.
            byte[] bytes = utf8.GetBytes(str + "\0");//need add a '\0'
            adjust_buffer((UInt32)(SYVELIN_EDEN_FRAM_HEADER_SIZE + bytes.Length));
            SetTypeValue((byte)(syvelinEValue.CharString));
            Buffer.BlockCopy(bytes, 0, m_pBuffer, (int)SYVELIN_EDEN_FRAM_HEADER_SIZE, bytes.Length);
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
        }
        public int SetValueWithCast(object val)
        {
            // Returns -1 for null and for a type value not handled below, 0 otherwise; exceptions
            // from Convert, such as an OverflowException for 100000 into Int16, reach the caller.
            if (val == null)
                return -1;

            // Dispatches on the type already in the header, so the type must be set, e.g. by
            // SetTypeValue or a received header, before calling.
            switch (GetTypeValue())
            {
                case (byte)(syvelinEValue.CharString):
                    this.SetAsString(val.ToString());
                    break;
                case (byte)(syvelinEValue.Bool):
                    this.SetAsBool(Convert.ToBoolean(val));
                    break;
                case (byte)(syvelinEValue.Char):
                    this.SetAsChar(Convert.ToChar(val));
                    break;
                case (byte)(syvelinEValue.Double):
                    this.SetAsDouble(Convert.ToDouble(val));
                    break;
                case (byte)(syvelinEValue.Float):
                    this.SetAsFloat(Convert.ToSingle(val));
                    break;
                case (byte)(syvelinEValue.Int):
                    this.SetAsInt(Convert.ToInt32(val));
                    break;
                case (byte)(syvelinEValue.Long):
                    this.SetAsLong(Convert.ToInt64(val));
                    break;
                case (byte)(syvelinEValue.Short):
                    this.SetAsShort(Convert.ToInt16(val));
                    break;
                case (byte)(syvelinEValue.UChar):
                    this.SetAsUChar(Convert.ToByte(val));
                    break;
                case (byte)(syvelinEValue.UInt):
                    this.SetAsUInt(Convert.ToUInt32(val));
                    break;
                case (byte)(syvelinEValue.ULong):
                    this.SetAsULong(Convert.ToUInt64(val));
                    break;
                case (byte)(syvelinEValue.UShort):
                    this.SetAsUShort(Convert.ToUInt16(val));
                    break;
                case (byte)(syvelinEValue.BinaryData):
                    if (val is byte[])
                        this.SetAsData((byte[])val);
                    else
                    {
                        // Any other object is turned into bytes by BinaryFormatter, and those
                        // bytes become the payload.
                        BinaryFormatter serializationFormatter = new BinaryFormatter();
                        MemoryStream memoryStream = new MemoryStream();
                        serializationFormatter.Serialize(memoryStream, val);
                        this.SetAsData(memoryStream.ToArray());
                    }
                    break;
                default:
                    return -1;
            }
            return 0;
        }
        /// <summary>
        /// Debug
        /// </summary>
        /// <param name="maxDataLength">The length value limitation for dumpping,
        /// if the value equal -1, it won't limit the dumpping length.</param>
        /// <returns></returns>
        public string DumpFrameToString(int maxDataLength = -1)
        {
            // Hex widths follow the field sizes: 1 digit for the 4-bit scope, 2 for the type, 5
            // for the 20-bit ID, 8 for the size and 2 for the checksum.
            String ret = String.Format("[EDEN][0x{0:X1}][0x{1:X2}][0x{2:X5}][0x{3:X8}][0x{4:X2}][", GetFrameScope(), GetTypeValue(), GetParameterID(), GetDataSize(), GetCHK());

            UInt32 size = GetDataSize();
            for (UInt32 i = 0; i < size; ++i)
            {
                // i is unsigned, so the default -1 never matches and the whole payload is printed;
                // with maxDataLength=2 and 5 bytes, two bytes are printed and then "...".
                if (i == maxDataLength)
                {
                    ret += "...";
                    break;
                }
                // For small frames GetDataPtrIndex is 4 and GetDataSize is 4, so the inline bytes
                // 4-7 are dumped.
                ret += String.Format("0x{0:X2} ", GetBufferPtr()[GetDataPtrIndex() + i]);
            }
            ret += "]";
            return ret;
        }
        #region Member Var
        public byte GetCHK() { return m_pBuffer[8]; }
        /// <summary>
        /// True only when byte 8 equals the XOR of bytes 0-7, which each setter restores as its
        /// last step.
        /// </summary>
        public bool HasValidCHK() { return (m_pBuffer[8] == SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer)) ? true : false; }
        /// <summary>
        /// Header: 'byte4, byte5, byte6, byte7'二进制数据对应的是整数值，代表帧的数据内容字节数，取值范围为[0, 2^32 - 1 -9]。
        /// Bit/EVE: 'byte4, byte5, byte6, byte7'二进制数据对应的是整数值，代表帧的"Real EVE"值。
        /// Real-EVE: "Real EVE"值用于表达"2^32 + 与类型值对应的取值范围”。
        /// </summary>
        public bool IsSmallFrame() { return IsSmallFrame(GetTypeValue()); }
        public byte[] GetBufferPtr() { return m_pBuffer; }
        public UInt32 GetBufferSize() { return (UInt32)(m_pBuffer.Length); }
        public byte GetFrameScope() { return SYVELIN_EDEN_FRAME_GET_FRAMESCOPE(m_pBuffer[0]); }
        public byte GetTypeValue() { return SYVELIN_EDEN_FRAME_GET_TYPEVALUE(m_pBuffer[0], m_pBuffer[1]); }
        public UInt32 GetParameterID() { return SYVELIN_EDEN_FRAME_GET_PARAMETERID(m_pBuffer[1], m_pBuffer[2], m_pBuffer[3]); }
        /// <summary>
        /// Payload frames keep their data after the header at offset 9; 9-byte frames keep the
        /// inline value at offset 4.
        /// </summary>
        public UInt32 GetDataPtrIndex() { return (m_pBuffer.Length > SYVELIN_EDEN_FRAM_HEADER_SIZE) ? SYVELIN_EDEN_FRAM_HEADER_SIZE : 4; }
        /// <summary>
        /// A payload frame reports bytes 4-7 as its size, a 9-byte inline type reports 4, and a
        /// 9-byte non-inline type, such as an empty BinaryData, reports 0.
        /// </summary>
        public UInt32 GetDataSize() { return (m_pBuffer.Length > SYVELIN_EDEN_FRAM_HEADER_SIZE) ? SYVELIN_EDEN_FRAME_GET_DATASIZE(m_pBuffer[4], m_pBuffer[5], m_pBuffer[6], m_pBuffer[7]) : (IsSmallFrame() ? 4u : 0); }
        public UInt32[] GetDataAsUInt32Array()
        {
            // Returns null for any type but BinaryData.
            if (GetTypeValue() == (byte)(syvelinEValue.BinaryData))
            {
                UInt32 size = GetDataSize();
                // Integer division drops any tail, e.g. 10 payload bytes give 2 values and the
                // last 2 bytes are ignored.
                UInt32[] results = new UInt32[size / 4];
                for (int i = 0; i < results.Length; ++i)
                    results[i] = BitConverter.ToUInt32(m_pBuffer, (int)GetDataPtrIndex() + (i * 4));
                return results;
            }
            else
                return null;
        }
        /// <summary>
        /// Any nonzero byte 4 counts as true.
        /// </summary>
        public bool GetAsBool() { return (m_pBuffer[4] > 0) ? true : false; }
        public char GetAsChar() { return (char)m_pBuffer[4]; }
        public byte GetAsUChar() { return m_pBuffer[4]; }
        /// <summary>
        /// These getters do not check the type value; they read from offset 4 for inline frames and
        /// offset 9 otherwise.
        /// </summary>
        public Int16 GetAsShort() { return BitConverter.ToInt16(m_pBuffer, (int)GetDataPtrIndex()); }
        public UInt16 GetAsUShort() { return BitConverter.ToUInt16(m_pBuffer, (int)GetDataPtrIndex()); }
        public Int32 GetAsInt() { return BitConverter.ToInt32(m_pBuffer, (int)GetDataPtrIndex()); }
        public UInt32 GetAsUInt() { return BitConverter.ToUInt32(m_pBuffer, (int)GetDataPtrIndex()); }
        public Int64 GetAsLong() { return BitConverter.ToInt32(m_pBuffer, (int)GetDataPtrIndex()); }
        public UInt64 GetAsULong() { return BitConverter.ToUInt32(m_pBuffer, (int)GetDataPtrIndex()); }
        public string GetAsString(){
            // Type values with no case below return this literal text.
            string str = "UnKnown";

            switch (GetTypeValue())
            {
                case (byte)(syvelinEValue.CharString):
                    // Decodes the whole payload, then strips every NUL, e.g. 61 62 00 gives "ab".
                    str = Encoding.UTF8.GetString(m_pBuffer, (int)SYVELIN_EDEN_FRAM_HEADER_SIZE, (int)(m_pBuffer.Length - SYVELIN_EDEN_FRAM_HEADER_SIZE)).Replace("\0", string.Empty);
                    break;
                case (byte)(syvelinEValue.Bool):
                    str = GetAsBool().ToString();
                    break;
                case (byte)(syvelinEValue.Char):
                    str = GetAsChar().ToString();
                    break;
                case (byte)(syvelinEValue.Double):
                    str = GetAsDouble().ToString();
                    break;
                case (byte)(syvelinEValue.Float):
                    str = GetAsFloat().ToString();
                    break;
                case (byte)(syvelinEValue.Int):
                    str = GetAsInt().ToString();
                    break;
                case (byte)(syvelinEValue.Long):
                    str = GetAsLong().ToString();
                    break;
                case (byte)(syvelinEValue.Short):
                    str = GetAsShort().ToString();
                    break;
                case (byte)(syvelinEValue.UChar):
                    str = GetAsUChar().ToString();
                    break;
                case (byte)(syvelinEValue.UInt):
                    str = GetAsUInt().ToString();
                    break;
                case (byte)(syvelinEValue.ULong):
                    str = GetAsULong().ToString();
                    break;
                case (byte)(syvelinEValue.UShort):
                    str = GetAsUShort().ToString();
                    break;
                case (byte)(syvelinEValue.BinaryData):
                    {
                        // Gives "0x.. " per payload byte, each followed by a space, and an empty
                        // string for an empty payload.
                        str = string.Empty;
                        UInt32 size = GetDataSize();
                        for (UInt32 i = 0; i < size; ++i)
                            str += String.Format("0x{0:X2} ", GetBufferPtr()[GetDataPtrIndex() + i]);
                    }
                    break;
                default:
                    break;
            }

            return str;
        }
        public object GetAsObject()
        {
            // Stays null for type values with no case below.
            object obj = null;

            switch (GetTypeValue())
            {
                case (byte)(syvelinEValue.CharString):
                    // The length leaves out the final payload byte, the terminator that
                    // SetAsString adds, and then strips any other NULs.
                    obj = Encoding.UTF8.GetString(m_pBuffer, (int)SYVELIN_EDEN_FRAM_HEADER_SIZE, (int)(m_pBuffer.Length - SYVELIN_EDEN_FRAM_HEADER_SIZE - 1)).Replace("\0", string.Empty);
                    break;
                case (byte)(syvelinEValue.Bool):
                    obj = GetAsBool();
                    break;
                case (byte)(syvelinEValue.Char):
                    obj = GetAsChar();
                    break;
                case (byte)(syvelinEValue.Double):
                    obj = GetAsDouble();
                    break;
                case (byte)(syvelinEValue.Float):
                    obj = GetAsFloat();
                    break;
                case (byte)(syvelinEValue.Int):
                    obj = GetAsInt();
                    break;
                case (byte)(syvelinEValue.Long):
                    obj = GetAsLong();
                    break;
                case (byte)(syvelinEValue.Short):
                    obj = GetAsShort();
                    break;
                case (byte)(syvelinEValue.UChar):
                    obj = GetAsUChar();
                    break;
                case (byte)(syvelinEValue.UInt):
                    obj = GetAsUInt();
                    break;
                case (byte)(syvelinEValue.ULong):
                    obj = GetAsULong();
                    break;
                case (byte)(syvelinEValue.UShort):
                    obj = GetAsUShort();
                    break;
                case (byte)(syvelinEValue.BinaryData):
                    {
                        UInt32 size = GetDataSize();
                        // Copies the payload into a new array, so changes to the result do not
                        // touch the frame.
                        byte[] ret = new byte[size];
                        for (UInt32 i = 0; i < size; ++i)
                            ret[i] = GetBufferPtr()[GetDataPtrIndex() + i];

                        obj = ret;
                    }
                    break;
                default:
                    break;
            }

            return obj;
        }
        public float GetAsFloat() { return BitConverter.ToSingle(m_pBuffer, (int)GetDataPtrIndex()); }
        /// <summary>
        /// Returns 0 for every type but Double, which reads the 8 bytes after the header.
        /// </summary>
        public double GetAsDouble() { return GetTypeValue() == (byte)(syvelinEValue.Double) ? BitConverter.ToDouble(m_pBuffer, (int)SYVELIN_EDEN_FRAM_HEADER_SIZE) : 0d; }
        #endregion
        #region Helper Func
        private byte[] reset_buffer(UInt32 size)
        {
            // Zeroes in place and keeps the same array, so a reference from GetBufferPtr stays
            // valid; no data size is written here, and the calls that reach this path pass the
            // 9-byte header size.
            if (size == m_pBuffer.Length)
            {
                for (UInt32 i = 0; i < size; ++i)
                    m_pBuffer[i] = 0;
                return m_pBuffer;
            }
            else if (size < SYVELIN_EDEN_FRAM_HEADER_SIZE) size = SYVELIN_EDEN_FRAM_HEADER_SIZE;

            m_pBuffer = new byte[size];
            for (UInt32 i = 0; i < size; ++i)
                m_pBuffer[i] = 0;

            // A buffer longer than the header records its payload size little-endian in bytes 4-7,
            // e.g. size 12 writes 03 00 00 00.
            if (size > SYVELIN_EDEN_FRAM_HEADER_SIZE)
            {
                UInt32 datasize = (UInt32)(size - SYVELIN_EDEN_FRAM_HEADER_SIZE);
                m_pBuffer[4] = (byte)(datasize & 0x000000ff);
                m_pBuffer[5] = (byte)(datasize >> 8);
                m_pBuffer[6] = (byte)(datasize >> 16);
                m_pBuffer[7] = (byte)(datasize >> 24);
            }
            return m_pBuffer;
        }
        private byte[] adjust_buffer(UInt32 size)
        {
            // An equal size changes nothing, not even stale bytes 4-7, which is why the SetAs
            // methods zero or overwrite those bytes themselves.
            if (size == m_pBuffer.Length)
                return m_pBuffer;

            // Saves scope, type and parameter ID in bytes 0-3 across the rebuild, since
            // reset_buffer zeroes everything; byte 8 is left 0, and every caller recomputes it.
            byte[] bytes4 = new byte[4];
            bytes4[0] = m_pBuffer[0];
            bytes4[1] = m_pBuffer[1];
            bytes4[2] = m_pBuffer[2];
            bytes4[3] = m_pBuffer[3];

            reset_buffer(size);

            m_pBuffer[0] = bytes4[0];
            m_pBuffer[1] = bytes4[1];
            m_pBuffer[2] = bytes4[2];
            m_pBuffer[3] = bytes4[3];

            return m_pBuffer;
        }
        private bool reinterpret_frame()
        {
            // Inline types carry no payload, so the 9-byte buffer is already complete.
            if (IsSmallFrame() == true) //只有当数据值类型为String/Data的时候, 'byte4,byte5,byte6,byte7'四字节值有效,用于表达当帧的数据内容占用的字节数
                return true;

            UInt32 blockSize = SYVELIN_EDEN_FRAME_GET_DATASIZE(m_pBuffer[4], m_pBuffer[5], m_pBuffer[6], m_pBuffer[7]); //小端模式，计算当帧数据对应的字节数
            // Rejects sizes whose 9 + size would exceed the largest array .NET allows, reported as
            // code 3 by SetFromHeader.
            if (blockSize > Array.MaxLength - SYVELIN_EDEN_FRAM_HEADER_SIZE)
                return false;
            adjust_buffer((UInt32)(SYVELIN_EDEN_FRAM_HEADER_SIZE + blockSize));//将m_pBuffer的大小调整到该帧接下来应该包含的字节数
            // reset_buffer wrote the same size back and bytes 0-3 were kept, so this recomputation
            // gives the checksum that was just verified.
            m_pBuffer[8] = SYVELIN_EDEN_FRAME_GET_CHK(m_pBuffer);
            return true;
        }
        #endregion
        #region member var
        /// <summary>
        /// Header length: bytes 0-7 of fields plus the checksum in byte 8.
        /// </summary>
        public const UInt32 SYVELIN_EDEN_FRAM_HEADER_SIZE = 9;
        /// <summary>
        /// Holds header and payload together; it is replaced by a new array whenever the frame
        /// length changes.
        /// </summary>
        private byte[] m_pBuffer = new byte[SYVELIN_EDEN_FRAM_HEADER_SIZE];
        #endregion
    }
}
