using System.Security.Cryptography;
using System.IO;
                    
namespace HelperClasses
{
    public class TripleDESEncryption
    {
        public void Encrypt(MemoryStream fin, string outName, byte[] tdesKey, byte[] tdesIV)
        {
            // declare the write stream object 
            using (FileStream fout = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write))
            {
                //Encrypt the stream streaming
                EncryptData(fin, fout, tdesKey, tdesIV);
            }
        }

        public void Encrypt(MemoryStream fin, string outName)
        {
            byte[] tdesKey = null;
            byte[] tdesIV = null;
            //Create a Key
            CreateKeyAndIV(ref tdesKey, ref tdesIV);
            Encrypt(fin, outName, tdesKey, tdesIV);
        }

        public void Encrypt(string inName, string outName, byte[] tdesKey, byte[] tdesIV)
        {
            using (FileStream fin = new FileStream(inName, FileMode.Open, FileAccess.Read))
            // declare the write stream object 
            {
                using (FileStream fout = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    //Encrypt the stream streaming
                    EncryptData(fin, fout, tdesKey, tdesIV);
                }
            }
        }

        public void Encrypt(string inName, string outName)
        {
            byte[] tdesKey = null;
            byte[] tdesIV = null;
            //Create a Key
            CreateKeyAndIV(ref tdesKey, ref tdesIV);
            Encrypt(inName, outName, tdesKey, tdesIV);
        }

        private void EncryptData(Stream fin, FileStream fout, byte[] tdesKey, byte[] tdesIV)
        {
            // These numbers are arbitrary; any positive number will do 
            const int blockSize = 100;
            fout.SetLength(0);     //start with the output file at zero length 

            //Set up a Buffer.
            byte[] bin = new byte[blockSize];
            long rdlen = 0;
            long totlen = fin.Length;
            fin.Position = 0;     //read the whole input, even a stream left at its end after writing

            //declare the Tripple DES service class instance.
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

            CryptoStream encStream = new CryptoStream(fout,tdes.CreateEncryptor(tdesKey, tdesIV),CryptoStreamMode.Write);
            using (encStream)
            {
                // Read from the input file, then encrypt and write to the output file.
                while (rdlen < totlen)
                {
                    int len = fin.Read(bin, 0, blockSize);
                    encStream.Write(bin, 0, len);
                    rdlen = rdlen + len;
                }
                encStream.FlushFinalBlock();
            }
            //// When this returns, the entire input file is encrypted. 
        }

        public void Decrypt(string inName, MemoryStream fout, byte[] tdesKey, byte[] tdesIV)
        {
            //Open the file we are going to read
            using (FileStream fin = new FileStream(inName, FileMode.Open, FileAccess.Read))
            {
                DecryptData(fin, fout, tdesKey, tdesIV);
            }
        }

        public void Decrypt(string inName, MemoryStream fout)
        {
            byte[] tdesKey = null;
            byte[] tdesIV = null;
            CreateKeyAndIV(ref tdesKey, ref tdesIV);
            //Open the file we are going to read
            using (FileStream fin = new FileStream(inName, FileMode.Open, FileAccess.Read))
            {
                DecryptData(fin, fout, tdesKey, tdesIV);
            }
        }

        public void Decrypt(string inName, string outName, byte[] tdesKey, byte[] tdesIV)
        {
            //Open the file we are going to read
            using (FileStream fin = new FileStream(inName, FileMode.Open, FileAccess.Read))
            {
                using (FileStream fout = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    DecryptData(fin, fout, tdesKey, tdesIV);
                }
            }
        }

        public void Decrypt(string inName, string outName)
        {
            byte[] tdesKey = null;
            byte[] tdesIV = null;
            CreateKeyAndIV(ref tdesKey, ref tdesIV);
            //Open the file we are going to read
            using (FileStream fin = new FileStream(inName, FileMode.Open, FileAccess.Read))
            {
                using (FileStream fout = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    DecryptData(fin, fout, tdesKey, tdesIV);
                }
            }
        }

        private void DecryptData(Stream fin, Stream fout, byte[] tdesKey, byte[] tdesIV)
        {
            // These numbers are arbitrary; any positive number will do 
            const int blockSize = 100;
            fout.SetLength(0);     //start with the output file at zero length 
            
            //Create a output stream to collect all the data, because we need to buffer all the writes until we flush.
            using (MemoryStream msOut = new MemoryStream())
            {
                //Set up a Buffer.
                byte[] bin = new byte[blockSize];
                long rdlen = 0;
                long totlen = fin.Length;

                //declare the Tripple DES service class instance.
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                CryptoStream decStream = new CryptoStream(msOut, tdes.CreateDecryptor(tdesKey, tdesIV), CryptoStreamMode.Write);
                using (decStream)
                {
                    // Read from the input file, write and to the output stream
                    while (rdlen < totlen)
                    {
                        int len = fin.Read(bin, 0, blockSize);
                        decStream.Write(bin, 0, len);
                        rdlen = rdlen + len;
                    }
                    //Flush to the stream
                    decStream.FlushFinalBlock();
                    //Now write to the output file stream
                    msOut.WriteTo(fout);
                }
            }
        }


        private void CreateKeyAndIV(ref byte[] tdesKey, ref byte[] tdesIV)
        {
            //Placeholder key and IV
            tdesKey = new byte[] {
                0x01,0x02,0x03,0x04,0x05,0x06,0x07,0x08,0x09,0x0A,0x0B,0x0C,0x0D,0x0E,0x0F,0x10,
                0x11,0x12,0x13,0x14,0x15,0x16,0x17,0x18,
            };
            tdesIV = new byte[]{
                0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
            };
        }
    }
}
