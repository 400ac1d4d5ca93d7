using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// Reads a signed license file from the static constructor and publishes the result in static
    /// fields. Y true means the license is not accepted. Y stays false only when the signature
    /// verifies and parse finds the payload in date and on the matching device.
    /// </summary>
    public class OSL
    {
        public static bool VAL = false;
        public static bool CS = false;
        public static bool OK = false;
        public static bool V = true;
        public static bool X = true;
        public static bool S = true;
        public static bool d3 = true;
        public static bool O0 = true;
        public static bool SK = true;
        public static bool LL = true;
        public static bool KS = true;
        public static bool XX = false;
        public static bool NO = false;
        public static bool VALID = false;
        public static bool Y = true;
        public static string g = "";
        public static string s = "";
        public static string did = "";
        public static DateTime dt = DateTimeExt.Now;
        public static int type = 0;

        [DllImport("zlib.dll")]
        private static extern int uncompress(byte[] dest, ref int destLen, byte[] src, int srcLen);

        static OSL()
        {
            Init();
        }

        public static void Init()
        {
            try
            {
                // The file is looked for beside the executing assembly first, then at the root of
                // the file system.
                string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\throttlelauncher.ths";
                FileStream fs;
                if (File.Exists(path))
                {
                    fs = File.OpenRead(path);
                }
                else {
                    fs = File.OpenRead("\\throttlelauncher.ths");
                }
                
                // Only the first 400 bytes of the file are read, and the inflated output is capped
                // at 400 bytes. The text is taken as the ot_size bytes that uncompress reports
                // back.
                byte[] buffer = new byte[400];
                int size = fs.Read(buffer, 0, 400);
                fs.Close();

                byte[] ot = new byte[400];
                int ot_size = ot.Length;
                uncompress(ot, ref ot_size, buffer, size);
                string msgRec = System.Text.Encoding.UTF8.GetString(ot, 0, ot_size);
                
                //struct: 
                //Signature + '#' + Message
                //msg : type |grupo|data auth | device id if type==1 | code
                string[] lic = msgRec.Split('#');
                char[] keyi = {'P','U','B','L','I','C','_','K','E','Y','_','P','L','A','C','E','H','O','L','D','E','R'};

                // The last-but-one and last-but-three characters are shifted down by 1 and 2
                // before use, so the literal above is not the text that gets decoded.
                keyi[keyi.Length-2] = (char) (((int)keyi[keyi.Length-2])-1);
                keyi[keyi.Length-4] = (char)(((int)keyi[keyi.Length-4]) - 2);

                string public_key = new string(keyi);
                
                byte[] x509key = DOS(public_key);
                // DOS returns null only for invalid Base64, and then Y keeps its current value.
                if (x509key != null)
                {
                    // lic[0] is the Base64 signature and lic[1] the Base64 message, checked with
                    // SHA1 over the decoded message bytes. A null provider from DPK, or a missing
                    // '#' part, throws here and the catch sets Y.
                    RSACryptoServiceProvider rsaver = DPK(x509key);

                    //it is enought to check the public key without auth.
                    bool challange = rsaver.VerifyData(Convert.FromBase64String(lic[1]), "SHA1", Convert.FromBase64String(lic[0]));

                    Y = !challange;
                    if (!Y)
                    {
                        byte[] rawarray = Convert.FromBase64String(lic[1]);
                        parse(System.Text.Encoding.UTF8.GetString(rawarray, 0, rawarray.Length));
                    }
                }
            }
            catch (Exception)
            {
                Y = true;
            }
        }

        /// <summary>
        /// The payload is split on '|' into type, group, a day/month/year date, device id and code.
        /// A missing field or a bad number throws, and Init turns that into Y = true. type, g and
        /// dt are already assigned by then, so they can hold payload values even when Y ends true.
        /// </summary>
        private static void parse(string msg)
        {
            string[] parts = msg.Split('|');
            type = int.Parse(parts[0]);
            g = parts[1];
            string[] datae = parts[2].Split('/');
            dt = new DateTime(int.Parse(datae[2]), int.Parse(datae[1]), int.Parse(datae[0]));
            // For type above 1, the license stops being accepted once the current time passes one
            // month after the given date.
            dt = dt.AddMonths(1);
            if (type > 1)
            {
                if (DateTimeExt.Now > dt)
                {
                    Y = true;
                }
            }
            did = parts[3];
            // Type 1 binds the license to one device: the id must equal DeviceID.GetDeviceID()
            // exactly.
            if (type == 1)
            {
                if (DeviceID.GetDeviceID() != did)
                {
                    Y = true;
                }
            }
            s = parts[4];
        }

        private static byte[] DOS(string instr)
        {
            string encoded = instr.Trim();
            byte[] binaryData;

            StringBuilder sb = new StringBuilder(encoded);
            string doc = sb.ToString().Trim();

            try
            {
                binaryData = Convert.FromBase64String(doc);
            }
            catch (FormatException)
            {
                return null;
            }
            return binaryData;
        }
        /// <summary>
        /// Reads a DER-encoded RSA public key by hand into modulus and exponent. It returns null on
        /// any unexpected tag or a read past the end, and the reader is closed in every case.
        /// </summary>
        private static RSACryptoServiceProvider DPK(byte[] x509key)
        {

            // --- Set up stream to decode the asn.1 encoded RSA public key ---
            byte[] seqOid = {	0x30,  0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86,
					0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
            byte[] seq = new byte[15];
            MemoryStream mem = new MemoryStream(x509key);
            BinaryReader binr = new BinaryReader(mem);    //wrap Memory Stream with BinaryReader for easy reading
            byte bt = 0;
            ushort twobytes = 0;

            try
            {

                twobytes = binr.ReadUInt16();
                // ReadUInt16 is little-endian, so bytes 30 81 read as 0x8130. An 81 means one
                // length byte follows and 82 means two. A short-form length (under 128) is
                // rejected.
                if (twobytes == 0x8130)	//data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte();	//advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16();	//advance 2 bytes
                else
                    return null;

                seq = binr.ReadBytes(15);		//read the Sequence OID
                if (!CompareBytearrays(seq, seqOid))	//make sure Sequence for OID is correct
                    return null;

                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String is 03 81)
                    binr.ReadByte();	//advance 1 byte
                else if (twobytes == 0x8203)
                    binr.ReadInt16();	//advance 2 bytes
                else
                    return null;

                bt = binr.ReadByte();
                if (bt != 0x00)		//expect null byte next
                    return null;

                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130)	//data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte();	//advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16();	//advance 2 bytes
                else
                    return null;

                twobytes = binr.ReadUInt16();
                byte lowbyte = 0x00;
                byte highbyte = 0x00;

                if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81)
                    lowbyte = binr.ReadByte();	// read next bytes which is bytes in modulus
                else if (twobytes == 0x8202)
                {
                    highbyte = binr.ReadByte();	//advance 2 bytes
                    lowbyte = binr.ReadByte();
                }
                else
                    return null;
                // DER lengths are big-endian, so the bytes are swapped into a little-endian int.
                // For example, 82 01 01 gives 257.
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };   //reverse byte order since asn.1 key uses big endian order
                int modsize = BitConverter.ToInt32(modint, 0);

                byte firstbyte = binr.ReadByte();
                binr.BaseStream.Seek(-1, SeekOrigin.Current);

                // A leading zero only keeps the DER integer positive. RSAParameters takes the
                // unsigned magnitude, so the zero is skipped and 257 becomes 256 bytes. The byte
                // was peeked by reading it and seeking back.
                if (firstbyte == 0x00)
                {	//if first byte (highest order) of modulus is zero, don't include it
                    binr.ReadByte();	//skip this null byte
                    modsize -= 1;	//reduce modulus buffer size by 1
                }

                byte[] modulus = binr.ReadBytes(modsize);	//read the modulus bytes

                if (binr.ReadByte() != 0x02)			//expect an Integer for the exponent data
                    return null;
                // The exponent length is taken from a single byte, so only short-form exponent
                // lengths are read correctly.
                int expbytes = (int)binr.ReadByte();		// should only need one byte for actual exponent data (for all useful values)
                byte[] exponent = binr.ReadBytes(expbytes);

                // ------- create RSACryptoServiceProvider instance and initialize with public key -----
                RSACryptoServiceProvider RSAprovider = new RSACryptoServiceProvider();
                RSAParameters RSAkeyInfo = new RSAParameters();
                RSAkeyInfo.Modulus = modulus;
                RSAkeyInfo.Exponent = exponent;
                RSAprovider.ImportParameters(RSAkeyInfo);
                return RSAprovider;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                binr.Close();
            }
        }
        private static Boolean CompareBytearrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }
            return true;
        }
    }
}
