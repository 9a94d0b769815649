/*
 * Scrambles and unscrambles bytes 1 to 7 of an eight-byte ANT payload. It uses the channel ID
 * split into its low and next bytes, payload byte 0, and a three-byte key chosen by the RU flag:
 * the RU key when true, the HUB key otherwise, and the two-argument overloads pick RU. Byte 0 is
 * never changed. For each later byte, the 0x02 bit of the preceding plain byte picks between a
 * keyed XOR and a nibble swap. DecryptData undoes EncryptData step for step.
 */
using System;

namespace alroVel.Device.ANT
{
    public static class dravivioDeviceCrypto
    {
        private static byte[] cryptKeyRU = new byte[] { 0x00, 0x00, 0x00 };

        private static byte[] cryptKeyHUB = new byte[] { 0x00, 0x00, 0x00 };

        public static byte[] DecryptData(int channelId, byte[] data)
        {
            return DecryptData(channelId, data, true);
        }

        public static byte[] DecryptData(int channelId, byte[] data, bool RUchannel)
        {
            byte temp = 0;
            // Only bits 0 to 15 of channelId are used: 0x1234 gives cid1 = 0x34 and cid2 = 0x12.
            byte cid1 = (byte)(channelId & 0xFF);
            byte cid2 = (byte)(channelId >> 8);

            byte pkt = 0;
            byte[] pData = new byte[data.Length];
            byte[] crypKey = null;


            if (RUchannel)
                crypKey = cryptKeyRU;
            else
                crypKey = cryptKeyHUB;

            // Works on a copy, so the caller's array is left as it was; data must hold at least 8
            // bytes.
            Array.Copy(data, pData, data.Length);

            for (int i = 0x01; i < 0x08; i++)
            {
                pkt = pData[i];

                // pData[i - 1] was already decrypted in the previous round, so the branch is
                // chosen by the same plain byte the encryptor looked at.
                if ((byte)(pData[i - 0x01] & 0x02) > 0x00)
                {
                    switch (i)
                    {
                        case 0x01:
                            pkt ^= crypKey[0];
                            break;
                        case 0x02:
                            pkt ^= crypKey[1];
                            break;
                        case 0x03:
                            pkt ^= crypKey[2];
                            break;
                        default:
                            pkt ^= cid2;
                            break;
                    }
                }
                else
                {
                    pkt ^= cid2;

                    // Swaps the two nibbles back, e.g. 0xA3 becomes 0x3A, undoing the swap done in
                    // EncryptData.
                    temp = (byte)(pkt << 0x04);

                    pkt >>= 0x04;
                    pkt += temp;
                }

                pkt ^= pData[0x00];
                pkt ^= cid1;

                pData[i] = pkt;
            }
            return pData;
        }

        public static byte[] EncryptData(int channelId, byte[] data)
        {
            return EncryptData(channelId, data, true);
        }

        public static byte[] EncryptData(int channelId, byte[] data, bool channelRU)
        {
            byte[] crypKey = null;

            if (channelRU)
                crypKey = cryptKeyRU;
            else
                crypKey = cryptKeyHUB;

            byte mask = 0;
            byte temp = 0;
            byte cid1 = (byte)(channelId & 0xFF);
            byte cid2 = (byte)(channelId >> 8);
            byte pkt;

            // Encrypts in place and returns the same array; prev_pkt keeps the original plain byte
            // because data[pkt - 1] has already been overwritten.
            byte prev_pkt = data[0x00];

            for (pkt = 0x01; pkt < 0x08; pkt++)
            {
                byte tmp_prev_pkt = prev_pkt;

                prev_pkt = data[pkt];

                mask = data[pkt];

                mask ^= cid1;
                mask ^= data[0x00];

                if ((byte)(tmp_prev_pkt & 0x02) > 0x00)
                {
                    switch (pkt)
                    {
                        case 0x01:
                            mask ^= crypKey[0];
                            break;
                        case 0x02:
                            mask ^= crypKey[1];
                            break;
                        case 0x03:
                            mask ^= crypKey[2];
                            break;
                        default:
                            mask ^= cid2;
                            break;
                    }

                }
                else
                {
                    temp = (byte)(mask << 0x04);

                    mask >>= 0x04;
                    mask += temp;

                    mask ^= cid2;
                }
                data[pkt] = mask;
            }
            return data;
        }


    }
}
