/*
 * Wraps a single Java Cipher for AES encryption and decryption of byte blocks, hex strings and
 * whole files, plus helpers that convert between strings, bytes and hex. Init must be called first
 * to create the cipher from a transformation string; every other method uses that shared cipher.
 * Some methods take a key and re-initialise the cipher for each 16-byte block with Update followed
 * by DoFinal. The overloads without a key only call Update, so they rely on a prior
 * SetBinKeyEncrypt or SetBinKeyDecrypt and continue the cipher's state from call to call.
 * EncryptFile and DecryptFile use that state across a 16-byte size header and then 1024-byte
 * chunks.
 */
using System;
using System.Text;
using Android;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;

public class CAES
{
    /// <summary>
    /// Shared by every method and null until Init is given a non-null transformation, so any crypto
    /// call made before Init fails.
    /// </summary>
    private Cipher cipher;
    /// <summary>
    /// Holds the key from the SetBinKey methods so that DisposeKey can release it after the file
    /// methods finish; per-call keys in other methods are separate locals.
    /// </summary>
    private SecretKeySpec SecretKey;

    public CAES()
	{}

    /// <summary>
    /// Sets up the persistent encrypt state that the key-less Encrypt overload and EncryptFile
    /// continue from.
    /// </summary>
    public void SetBinKeyEncrypt(byte[] keybytes)
    {
        SecretKey = new SecretKeySpec(keybytes, "AES");
        cipher.Init(CipherMode.EncryptMode, SecretKey);
    }

    /// <summary>
    /// Sets up the persistent decrypt state that the key-less Decrypt overload and DecryptFile
    /// continue from.
    /// </summary>
    public void SetBinKeyDecrypt(byte[] keybytes)
    {
        SecretKey = new SecretKeySpec(keybytes, "AES");
        cipher.Init(CipherMode.DecryptMode, SecretKey);
    }

    private void DisposeKey()
    {
        if (SecretKey != null)
        {
            SecretKey.Dispose();
        }
    }

    /// <summary>
    /// A null transformation is ignored and leaves any earlier cipher in place.
    /// </summary>
    public void Init(string Methode)
    {
        if (Methode != null)
        {
            cipher = Cipher.GetInstance(Methode);
        }
    }

    /// <summary>
    /// Re-initialises the cipher with a fresh key, so any running state left by SetBinKeyDecrypt is
    /// replaced. The result is the whole PlainTextMaxLength buffer, not trimmed to the count that
    /// Update and DoFinal report, so unused tail bytes stay zero.
    /// </summary>
    public byte[] Decrypt(byte[] EncryptedData, ushort EncryptedDataLength, ushort PlainTextMaxLength, byte[] keybytes)
    {
        SecretKeySpec newSecretKey = new SecretKeySpec(keybytes, "AES");
        cipher.Init(CipherMode.DecryptMode, newSecretKey);
        byte[] decode = new byte[PlainTextMaxLength];
        // DoFinal then writes any remaining output right after the bytes Update produced, at
        // offset outputLen.
        ushort outputLen = (ushort)cipher.Update(EncryptedData, 0, EncryptedDataLength, decode, 0);
        outputLen += (ushort)cipher.DoFinal(decode, outputLen);
        newSecretKey.Dispose();
        return decode;
    }

    /// <summary>
    /// Decrypts exactly one 16-byte block, with the key string turned into UTF-8 bytes that are
    /// zero-extended to a multiple of 16. A null key skips decryption and returns a one-byte array.
    /// </summary>
    public byte[] DecryptBlock(byte[] EncryptedData, string keystring) //method without outputbuffer
    {
        if (keystring != null)
        {
            byte[] keybytes = StringToBin(keystring, false);
            return Decrypt(EncryptedData, 16, 16, keybytes);
        }
        return new byte[1];
    }

    public byte[] DecryptBlock(byte[] EncryptedData, byte[] keybytes) //method without outputbuffer
    {
        return Decrypt(EncryptedData, 16, 16, keybytes);
    }

    /// <summary>
    /// Decrypts in independent 16-byte blocks, re-initialising the cipher for each one. Plaintext
    /// must hold the length rounded up to a multiple of 16, and PlainTextLength counts whole
    /// blocks. For example, length 20 gives a full block at 0, then 4 bytes plus 12 zeros at 16,
    /// for 32 bytes.
    /// </summary>
    public void DecryptBinary(byte[] EncryptedData, ushort EncryptedDataLength, byte[] Plaintext, ref ushort PlainTextLength, byte[] keybytes)
    {
        SecretKeySpec newSecretKey = new SecretKeySpec(keybytes, "AES");
        ushort DataPos = 0;
        bool MaxLength = false;
        ushort i = 0;
        ushort outputLen = 0;

        PlainTextLength = 0;

        byte[] CryptData = new byte[16];
        byte[] TempCryptData = new byte[16];

        do
        {
            // Using >= means an exact multiple of 16 ends on its last full block: length 16 is one
            // block, because 0+16 >= 16.
            if (DataPos + 16 >= EncryptedDataLength)
            {
                i = 0;
                while (i < 16)
                {
                    // Clears bytes left over from the previous block so that a short tail is
                    // zero-padded.
                    TempCryptData[i] = 0;
                    i++;
                }

                i = 0;
                while (i < (EncryptedDataLength - DataPos))
                {
                    TempCryptData[i] = EncryptedData[i + DataPos];
                    i++;
                }
                MaxLength = true;
            }
            else
            {
                i = 0;
                while (i < 16)
                {
                    TempCryptData[i] = EncryptedData[i + DataPos];
                    i++;
                }
            }

            cipher.Init(CipherMode.DecryptMode, newSecretKey);
            outputLen = (ushort)cipher.Update(TempCryptData, 0, 16, CryptData, 0);
            outputLen += (ushort)cipher.DoFinal(CryptData, outputLen);

            PlainTextLength += 16;

            i = 0;
            while (i < 16)
            {
                Plaintext[i + DataPos] = CryptData[i];
                i++;
            }

            DataPos += 16;
        } while (MaxLength == false);

        newSecretKey.Dispose();
    }

    /// <summary>
    /// Continues the cipher state set by SetBinKeyDecrypt and calls only Update, never DoFinal, so
    /// successive calls act as one stream. The output buffer is rounded up to a multiple of 16, for
    /// example 20 bytes gives 32. PlainDataLength is the sum of what Update reports, which can
    /// differ from the bytes copied out.
    /// </summary>
    public byte[] Decrypt(byte[] EncryptedData, ushort EncryptedDataLength, ref ushort PlainDataLength)
    {
        // This value is always replaced by the branch below.
        ushort PlainTextMaxLength = (ushort)(((EncryptedDataLength / 16) + 1) * 16);

        if (EncryptedDataLength % 16 == 0)
        {
            PlainTextMaxLength = (ushort)((EncryptedDataLength / 16) * 16);
        }
        else
        {
            PlainTextMaxLength = (ushort)(((EncryptedDataLength / 16) + 1) * 16);
        }

        byte[] tempdata = new byte[PlainTextMaxLength];

        ushort DataPos = 0;
        bool MaxLength = false;
        ushort i = 0;
        byte[] CryptData = new byte[16];
        byte[] TempCryptData = new byte[16];
        PlainDataLength = 0;
        do
        {
            if (DataPos + 16 >= EncryptedDataLength)
            {
                i = 0;
                while (i < 16)
                {
                    TempCryptData[i] = 0;
                    i++;
                }

                i = 0;
                while (i < (EncryptedDataLength - DataPos))
                {
                    TempCryptData[i] = EncryptedData[i + DataPos];
                    i++;
                }

                MaxLength = true;
            }
            else
            {
                i = 0;
                while (i < 16)
                {
                    TempCryptData[i] = EncryptedData[i + DataPos];
                    i++;
                }
            }
            PlainDataLength += (ushort)cipher.Update(TempCryptData, 0, 16, CryptData, 0);
            i = 0;
            while (i < 16)
            {
                // All 16 bytes of CryptData are copied whatever count Update returned for this
                // block.
                tempdata[i + DataPos] = CryptData[i];
                i++;
            }

            DataPos += 16;
        } while (MaxLength == false);

        return tempdata;
    }

    /// <summary>
    /// Takes the hex text 32 characters (16 bytes) at a time and decrypts each block on its own
    /// with Update and DoFinal, then decodes the collected bytes as UTF-8 up to the first zero
    /// byte. A null argument returns an empty string.
    /// </summary>
    public string DecryptFromHex(string EncryptedData, string keystring)
    {
        string Result = "";

        if (EncryptedData != null && keystring != null)
        {
            string TempData;
            byte[] CryptData = new byte[16];
            byte[] PlainBlock = new byte[16];
            // Sized by the hex character count, which is twice the byte count, so it has room for
            // the rounded-up block output.
            byte[] TempCryptData = new byte[EncryptedData.Length];
            ushort DataPos = 0;
            SecretKeySpec newSecretKey = new SecretKeySpec(StringToBin(keystring, false), "AES");
            bool MaxLength = false;
            do
            {
                // A remainder of 32 characters or fewer is the last block, and FillUp makes it 16
                // bytes with zero padding.
                if (EncryptedData.Length > 32)
                {
                    TempData = EncryptedData.Substring(0, 32);
                    EncryptedData = EncryptedData.Substring(32, EncryptedData.Length - 32);
                    CryptData = HexToBin(TempData, false);
                }
                else
                {
                    CryptData = HexToBin(EncryptedData, true);
                    MaxLength = true;
                }

                cipher.Init(CipherMode.DecryptMode, newSecretKey);
                ushort outputLen = (ushort)cipher.Update(CryptData, 0, 16, PlainBlock, 0);
                outputLen += (ushort)cipher.DoFinal(PlainBlock, outputLen);

                for (ushort i = 0; i < 16; i++)
                {
                    TempCryptData[DataPos + i] = PlainBlock[i];
                }
                DataPos += 16;
            } while (MaxLength == false);
            if (DataPos > 0)
            {
                Result = BinToString(TempCryptData, DataPos);
            }

            newSecretKey.Dispose();
        }

        return Result;
    }

    /// <summary>
    /// Mirror of DecryptFromHex: the plaintext's UTF-8 bytes are zero-padded to a multiple of 16,
    /// encrypted block by block with the key, and returned as lowercase hex. Null or empty input or
    /// key returns "".
    /// </summary>
    public string EncryptToHex(string Plaintext, string keystring)
    {
        string Result = "";
        if (Plaintext != null && keystring != null)
        {
            if (Plaintext.Length > 0 && keystring.Length > 0)
            {
                byte[] CypherData;
                byte[] Plaintextdata;
                byte[] Keydata;
                ushort CypherDataLength = 0;
                Plaintextdata = StringToBin(Plaintext, true);
                Keydata = StringToBin(keystring, false);

                CypherData = Encrypt(Plaintextdata, (ushort)Plaintextdata.Length, ref CypherDataLength, Keydata);
                Result = ConvertToHex(CypherData, CypherDataLength);
            }
            else
            {
                return "";
            }
        }
        else
        {
            return "";
        }
        return Result;
    }

    /// <summary>
    /// Encrypts exactly the first 16 bytes of Plaintext. With a null key the zeroed 16-byte buffer
    /// is returned unencrypted.
    /// </summary>
    public byte[] EncryptBlock(byte[] Plaintext, string keystring)
    {
        byte[] CryptData = new byte[16];
        if (keystring != null)
        {
            SecretKeySpec newSecretKey = new SecretKeySpec(StringToBin(keystring, false), "AES");
            cipher.Init(CipherMode.EncryptMode, newSecretKey);
            ushort outputLen = (ushort)cipher.Update(Plaintext, 0, 16, CryptData, 0);
            outputLen += (ushort)cipher.DoFinal(CryptData, outputLen);
            newSecretKey.Dispose();
        }
        return CryptData;
    }

    /// <summary>
    /// Encrypts in independent 16-byte blocks and re-initialises the cipher for each one, the
    /// inverse of DecryptBinary. The output is rounded up to a multiple of 16, and CypherDataLength
    /// counts whole blocks. For example, 8 bytes of input gives one zero-padded block and a length
    /// of 16.
    /// </summary>
    public byte[] Encrypt(byte[] PlaintextBin, ushort PlaintextLength, ref ushort CypherDataLength, byte[] keybytes)
    {
        // This value is always replaced by the branch below.
        ushort CypherTextMaxLength = (ushort)(((PlaintextLength / 16) + 1) * 16);
        if (PlaintextLength % 16 == 0)
        {
            CypherTextMaxLength = (ushort)((PlaintextLength / 16) * 16);
        }
        else
        {
            CypherTextMaxLength = (ushort)(((PlaintextLength / 16) + 1) * 16);
        }
        byte[] tempdata = new byte[CypherTextMaxLength];

        SecretKeySpec newSecretKey = new SecretKeySpec(keybytes, "AES");

        ushort DataPos = 0;
        bool MaxLength = false;
        ushort i = 0;
        ushort outputLen = 0;
        byte[] Plaintext = new byte[16];
        byte[] CipherText = new byte[16];
        CypherDataLength = 0;
        do
        {
            // The same end-of-data rule as in decryption: the block that reaches or passes
            // PlaintextLength is zero-padded and ends the loop.
            if (DataPos + 16 >= PlaintextLength)
            {
                i = 0;
                while (i < 16)
                {
                    Plaintext[i] = 0;
                    i++;
                }

                i = 0;
                while (i < (PlaintextLength - DataPos))
                {
                    Plaintext[i] = PlaintextBin[i + DataPos];
                    i++;
                }
                MaxLength = true;
            }
            else
            {
                i = 0;
                while (i < 16)
                {
                    Plaintext[i] = PlaintextBin[i + DataPos];
                    i++;
                }
            }

            cipher.Init(CipherMode.EncryptMode, newSecretKey);
            outputLen = (ushort)cipher.Update(Plaintext, 0, 16, CipherText, 0);
            outputLen += (ushort)cipher.DoFinal(CipherText, outputLen);

            CypherDataLength += 16;

            i = 0;
            while (i < 16)
            {
                tempdata[i + DataPos] = CipherText[i];
                i++;
            }

            DataPos += 16;
        } while (MaxLength == false);

        newSecretKey.Dispose();

        return tempdata;
    }

    /// <summary>
    /// Continues the encrypt state from SetBinKeyEncrypt and calls only Update, so consecutive
    /// calls are one stream. The header and the file chunks in EncryptFile depend on this.
    /// CypherDataLength is the sum of Update's returned counts.
    /// </summary>
    public byte[] Encrypt(byte[] PlaintextBin, ushort PlaintextLength, ref ushort CypherDataLength)
    {
        ushort CypherTextMaxLength = (ushort)(((PlaintextLength / 16) + 1) * 16);
        if (PlaintextLength % 16 == 0)
        {
            CypherTextMaxLength = (ushort)((PlaintextLength / 16) * 16);
        }
        else
        {
            CypherTextMaxLength = (ushort)(((PlaintextLength / 16) + 1) * 16);
        }
        byte[] tempdata = new byte[CypherTextMaxLength];
        ushort DataPos = 0;
        bool MaxLength = false;
        ushort i = 0;
        byte[] Plaintext = new byte[16];
        byte[] CipherText = new byte[16];
        CypherDataLength = 0;
        do
        {
            if (DataPos + 16 >= PlaintextLength)
            {
                i = 0;
                while (i < 16)
                {
                    Plaintext[i] = 0;
                    i++;
                }

                i = 0;
                while (i < (PlaintextLength - DataPos))
                {
                    Plaintext[i] = PlaintextBin[i + DataPos];
                    i++;
                }

                MaxLength = true;
            }
            else
            {
                i = 0;
                while (i < 16)
                {
                    Plaintext[i] = PlaintextBin[i + DataPos];
                    i++;
                }
            }
            CypherDataLength += (ushort)cipher.Update(Plaintext, 0, 16, CipherText, 0);
            i = 0;
            while (i < 16)
            {
                tempdata[i + DataPos] = CipherText[i];
                i++;
            }

            DataPos += 16;
        } while (MaxLength == false);

        return tempdata;
    }

    /// <summary>
    /// Reverses EncryptFile. It decrypts the first 16 bytes as the header, whose first 8 bytes give
    /// the original size, then decrypts the rest in 1024-byte reads and writes no more than that
    /// size in total. On any exception both streams are closed and the exception is rethrown.
    /// </summary>
    public void DecryptFile(string SourceFilename, string DestinationFilename, byte[] keybytes)
    {
        byte[] buffer = new byte[1024];
        byte[] decryptbuffer = new byte[1024];
        System.IO.Stream fileStreamin = null;
        System.IO.Stream fileStreamout = null;
        ushort DataLength = 0;
        ulong DatasizeReconstructed = 0;
        ulong Datasize = 0;
        ushort size;

        try
        {
            // Must come before the header is read, because the header and body are decrypted as
            // one continuous Update stream, in the same order that EncryptFile produced them.
            SetBinKeyDecrypt(keybytes);

            fileStreamin = System.IO.File.Open(SourceFilename, System.IO.FileMode.Open);
            if (fileStreamin != null)
            {
                fileStreamout = System.IO.File.Open(DestinationFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                if (fileStreamout != null)
                {
                    System.IO.BinaryWriter binWriter = new System.IO.BinaryWriter(fileStreamout, Encoding.UTF8, true);
                    if (binWriter != null)
                    {
                        DatasizeReconstructed = 0;
                        size = (ushort)fileStreamin.Read(buffer, 0, 16);

                        byte[] decryptHeader = Decrypt(buffer, size, ref DataLength);

                        byte[] HeaderSize = new byte[8];

                        for (int i = 0; i < 8; i++)
                        {
                            HeaderSize[i] = decryptHeader[i];
                        }

                        // Reads the 8 header bytes with BitConverter in the platform byte order,
                        // the same way EncryptFile wrote them.
                        Datasize = BitConverter.ToUInt64(HeaderSize);
                        do
                        {
                            size = (ushort)fileStreamin.Read(buffer, 0, 1024);
                            if (size > 0)
                            {
                                decryptbuffer = Decrypt(buffer, size, ref DataLength);
                                // Trims the zero padding of the last block. For example, a
                                // 1000-byte original padded to 1008 bytes is cut back so that only
                                // 1000 bytes are written.
                                if ((DatasizeReconstructed + DataLength) > Datasize)
                                {
                                    DataLength = (ushort)(Datasize - DatasizeReconstructed);
                                }
                                binWriter.Write(decryptbuffer, 0, DataLength);
                                DatasizeReconstructed += DataLength;
                            }
                        } while (size > 0);

                        binWriter.Close();
                        binWriter.DisposeAsync();
                    }
                    fileStreamout.Flush();
                    fileStreamout.Close();
                }
                fileStreamin.Close();
            }
            DisposeKey();
        }
        catch (Exception exp)
        {
            exp.ToString();
            fileStreamout?.Close();
            fileStreamin?.Close();
            throw;
        }
    }

    /// <summary>
    /// Writes an encrypted 16-byte header holding the source length as a 64-bit value, then
    /// encrypts the file in 1024-byte reads, each zero-padded to a multiple of 16. Encryption
    /// continues one cipher stream from SetBinKeyEncrypt throughout. On any exception the streams
    /// are closed and the exception is rethrown.
    /// </summary>
    public void EncryptFile(string SourceFilename, string DestinationFilename, byte[] keybytes)
    {
        byte[] buffer = new byte[1024];
        byte[] encryptbuffer = new byte[1024];
        System.IO.Stream fileStreamin = null;
        System.IO.Stream fileStreamout = null;
        ushort size, DataLength = 0;
        long Datasize = 0;

        try
        {
            SetBinKeyEncrypt(keybytes);
            fileStreamin = System.IO.File.Open(SourceFilename, System.IO.FileMode.Open);
            if (fileStreamin != null)
            {
                fileStreamout = System.IO.File.Open(DestinationFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                if (fileStreamout != null)
                {
                    System.IO.BinaryWriter binWriter = new System.IO.BinaryWriter(fileStreamout, Encoding.UTF8, true);
                    if (binWriter != null)
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(SourceFilename);
                        if (fi != null)
                        {
                            Datasize = fi.Length;
                        }

                        byte[] Header = BitConverter.GetBytes(Datasize); //write datasize as 64bit value
                        // The 8 length bytes are zero-padded to one 16-byte block. Because this is
                        // the first Update on the freshly initialised cipher, DecryptFile must
                        // decrypt it first.
                        byte[] encryptHeader = Encrypt(Header, 8, ref DataLength); //encrypt header, always 16 bytes

                        for (int i = 0; i < 16; i++)
                        {
                            encryptbuffer[i] = 0;
                        }
                        for (int i = 0; i < 16; i++)
                        {
                            encryptbuffer[i] = encryptHeader[i];
                        }
                        binWriter.Write(encryptbuffer, 0, 16);

                        do
                        {
                            size = (ushort)fileStreamin.Read(buffer, 0, 1024);
                            if (size > 0)
                            {
                                encryptbuffer = Encrypt(buffer, size, ref DataLength);
                                // Only DataLength bytes, as reported by Update, are written from
                                // the rounded-up buffer.
                                binWriter.Write(encryptbuffer, 0, DataLength);
                            }
                        } while (size > 0);

                        binWriter.Close();
                        binWriter.DisposeAsync();
                    }
                    fileStreamout.Flush();
                    fileStreamout.Close();
                }
                fileStreamin.Close();
            }
            DisposeKey();
        }
        catch (Exception exp)
        {
            exp.ToString();
            fileStreamout?.Close();
            fileStreamin?.Close();
            throw;
        }
    }

    /// <summary>
    /// Parses each pair of hex digits into one byte. An odd final character is ignored. With FillUp
    /// the result is a 16-byte array, so at most 32 characters fit; otherwise the result is
    /// length/2 bytes.
    /// </summary>
    public byte[] HexToBin(string value, bool FillUp)
    {
        ushort Complete_Length = (ushort)(value.Length / 2);
        byte[] temp;
        if (FillUp == true)
        {
            temp = new byte[16];
        }
        else
        {
            temp = new byte[Complete_Length];
        }
        string hexchar;
        ushort i = 0;
        for (int N = 0; N < Complete_Length; N++)
        {
            hexchar = value.Substring(N * 2, 2);
            temp[i] = (byte)Convert.ToInt32(hexchar, 16);
            i++;
        }

        if (Complete_Length < 16)
        {
            Complete_Length = (ushort)(16 - Complete_Length);

            for (ushort j = 0; j < Complete_Length; j++)
            {
                temp[i] = 0;
            }
        }

        return temp;
    }

    /// <summary>
    /// Returns the UTF-8 bytes in an array rounded up to a multiple of 16, with zeros after the
    /// text; for example "abc" gives 16 bytes. A new array is already all zeros, so FillUp does not
    /// change the result. Empty input returns two zero bytes.
    /// </summary>
    public byte[] StringToBin(string value, bool FillUp)
    {
        if (value.Length > 0)
        {
            byte[] temp = Encoding.UTF8.GetBytes(value);
            ushort i = 0;
            byte[] output;
            ushort OutputLength = 0;
            if (temp.Length % 16 == 0)
            {
                OutputLength = (ushort)((temp.Length / 16) * 16);
            }
            else
            {
                OutputLength = (ushort)(((temp.Length / 16) + 1) * 16);
            }

            output = new byte[OutputLength];

            for (i = 0; i < temp.Length; i++)
            {
                output[i] = temp[i];
            }

            if (FillUp == true && temp.Length < OutputLength)
            {
                for (i = (ushort)(temp.Length); i < OutputLength; i++)
                {
                    output[i] = 0;
                }
            }

            return output;
        }
        else
        {
            byte[] tmp = { 0, 0 };
            return tmp;
        }
    }

    /// <summary>
    /// Decodes UTF-8 up to the first zero byte or up to MaxLength bytes. The scan starts at index
    /// 1, so the first byte is always included.
    /// </summary>
    public string BinToString(byte[] data, ushort MaxLength)
    {
        int n = 0;
        bool Flag = false;
        do
        {
            n++;

            if (n < MaxLength)
            {
                if (data[n] == 0)
                {
                    Flag = true;
                }
            }
            else
            {
                Flag = true;
            }
        } while (Flag == false);

        return Encoding.UTF8.GetString(data, 0, n);
    }

    /// <summary>
    /// Lowercase two-digit hex for the first length bytes, for example 0x0A gives "0a".
    /// </summary>
    public string ConvertToHex(byte[] value, ushort length)
    {
        string Result = "";

        for (ushort i = 0; i < length; i++)
        {
            Result += string.Format("{0:x2}", value[i]);
        }

        return Result;
    }
}
