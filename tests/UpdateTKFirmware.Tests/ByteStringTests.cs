using System;
using System.Text;
using Quarerio.Public.Routines;
using Xunit;

namespace UpdateTKFirmware.Tests
{
    public class ByteStringTests
    {
        static byte[] Bytes(string text) { return Encoding.ASCII.GetBytes(text); }

        /// <summary>
        /// "abcdefghijk", built with each Add overload from a capacity that has to grow.
        /// </summary>
        static ByteString Chain()
        {
            ByteString chain = new ByteString(2);
            chain.Add((byte)'a');
            chain.Add(Bytes("bc"));
            chain.Add(Bytes("xdex"), 1, 2);
            chain.Add("xfgx", 1, 2);
            chain.Add(new ByteString("hi"));
            chain.Add(new ByteString("xjkx"), 1, 2);
            chain.Add(Bytes("x"), 1, 3);
            return chain;
        }

        [Fact]
        public void Chain_IsReadBackWhole_AndInParts()
        {
            ByteString chain = Chain();

            Assert.Equal(11u, chain.Length);
            Assert.Equal(Bytes("abcdefghijk"), chain.ToArray());
            Assert.Equal("abcdefghijk", chain.ToString());
            Assert.Equal("cde", chain.ToString(2, 3));
            Assert.Equal("61 62 63 64 65 66 67 68 69 6A 6B ", chain.ToHexString());
            Assert.Equal(Bytes("cde"), chain.SubArray(2, 3));
            Assert.Equal(Bytes("ijk"), chain.SubArray(8, 5));
            Assert.Empty(chain.SubArray(11, 1));
            Assert.Null(chain.SubArray(12, 1));
            Assert.Equal("jk", chain.SubString(9, 5));
            Assert.Equal("", chain.SubString(12, 1));
            Assert.Equal("jk", chain.SubByteString(9, 5).ToString());
            Assert.Null(chain.SubByteString(12, 1));
            Assert.True(new ByteString(chain).IsEqual(chain));
            Assert.ThrowsAny<Exception>(delegate { byte b = chain[11]; });

            // Encoding.Default is UTF-8 here: more bytes than characters.
            ByteString text = new ByteString("Ключ");
            Assert.Equal(8u, text.Length);
            Assert.Equal("Ключ", text.ToString());
        }

        [Fact]
        public void IndexOf_FindsTheFirstOccurrence_OrMinusOne()
        {
            ByteString chain = new ByteString("abcdefabc");

            Assert.Equal(2, chain.IndexOf((byte)'c'));
            Assert.Equal(-1, chain.IndexOf((byte)'z'));
            Assert.Equal(1, chain.IndexOf("bc"));
            Assert.Equal(-1, chain.IndexOf("bd"));
            Assert.Equal(-1, chain.IndexOf("abcdefabcd"));
            Assert.Equal(3, chain.IndexOf(Bytes("def")));
            Assert.Equal(-1, chain.IndexOf(Bytes("dex")));
            Assert.Equal(-1, chain.IndexOf(Bytes("abcdefabcd")));
            Assert.Equal(5, chain.IndexOf(new ByteString("fab")));
            Assert.Equal(-1, chain.IndexOf(new ByteString("fax")));
            Assert.Equal(-1, chain.IndexOf(new ByteString("abcdefabcd")));
        }

        [Fact]
        public void RemoveAndReplace_EditInPlace()
        {
            ByteString chain = new ByteString("abcdefghij");
            chain.Remove(2, 3);
            Assert.Equal("abfghij", chain.ToString());
            chain.Remove(5, 10);
            Assert.Equal("abfgh", chain.ToString());
            Assert.ThrowsAny<Exception>(delegate { chain.Remove(5, 1); });

            chain = new ByteString("abcabc");
            Assert.True(chain.Replace(new ByteString("bc"), new ByteString("XY")));
            Assert.Equal("aXYabc", chain.ToString());
            Assert.False(chain.Replace(new ByteString("bc"), new ByteString("XYZ")));
            Assert.False(chain.Replace(new ByteString("zz"), new ByteString("XY")));
            chain.Replace(-1, new ByteString("12"));
            Assert.Equal("aXYabc", chain.ToString());
            chain.Replace(4, new ByteString("123"));
            Assert.Equal("aXYa12", chain.ToString());
        }

        [Fact]
        public void Bits_AreSetClearedAndRead()
        {
            ByteString bits = new ByteString();
            bits.Add(new byte[2]);

            bits.SetBitValue(10, 1);
            Assert.Equal(0x04, bits[1]);
            Assert.Equal(1, bits.GetBitValue(10));
            bits.SetBitValue(3, 7);
            bits.SetBitValue(4, 1);
            Assert.Equal(0x18, bits[0]);

            bits.SetBitValue(10, 0);
            bits.SetBitValue(3, 0);
            Assert.Equal(0, bits.GetBitValue(10));
            Assert.Equal(0x00, bits[1]);
            Assert.Equal(0x10, bits[0]);
            Assert.Equal(0, bits.GetBitValue(16));
        }
    }
}
