using System;
using System.Collections.Generic;
using System.Text;

namespace Quarerio.Public.Routines
{
    /// <summary>
    /// 
    /// Класс позволяет создавать и быстро обрабатывать цепочки байтов
    /// 
    /// </summary>
    public class ByteString
    {
        #region variables
        /// <summary>
        /// Only the first FLength bytes of FArray are valid, and FCapacity is the array size. Clear
        /// and Remove leave the bytes past FLength as they are.
        /// </summary>
        uint FLength = 0;
        private uint FCapacity = 30;
        byte[] FArray = null;
        #endregion variables

        #region private functions

        private void Create_Array()
        {
            FArray = new byte[FCapacity];
        }

        /// <summary>
        /// Grows only, and the new capacity is exactly size with no spare room. Appending one byte
        /// at a time past capacity therefore reallocates and copies on every call. Example: with
        /// capacity 30 and length 30, Add(byte) makes a 31-byte array and copies 30 bytes.
        /// </summary>
        private void Recreate_Array(uint size)
        {
            if (size <= FCapacity)
            {
                return;
            }

            FCapacity = size;
            byte[] newarray = new byte[FCapacity];

            if (FArray != null)
            {
                for (uint i = 0; i < FLength; i++)
                {
                    newarray[i] = FArray[i];
                }

                FArray = newarray;
            }
            else
            {
                FLength = 0;
            }
        }


        #endregion private functions

        #region public functions

        public String debug_comment = "";

        #region public constructors

        /// <summary>
        /// создает строку из заданного значения (передается unicode string)
        ///  
        /// Создает массив размером, как параметр aString, т.е. нет больших затратных и бесполезных
        /// реаллокаций
        /// 
        /// </summary>
        /// <param name="aString"></param>
        public ByteString(string aString)
        {
            // Capacity and Length are both set to the byte count of Encoding.Default, which is the
            // character count where it gives one byte per character.
            FCapacity = (uint)(Encoding.Default.GetByteCount(aString));
            Create_Array();
            Encoding.Default.GetBytes(aString, 0, aString.Length, FArray, 0);

            FLength = FCapacity;

        }

        /// <summary>
        /// 
        /// Конструктор с указанием размера (количества байт под массив). Если нужно добавлять много байтов
        /// встроено динамическое управление размером массива. Однако
        /// если указать сразу максимальный размер, то будет выделен единый блок памяти в однократной попытке
        /// Это быстрее чем создавать пустую строку и добавлять в нее новые куски.
        /// </summary>
        /// <param name="Capacity"></param>
        public ByteString(UInt32 Capacity)
        {
            // A capacity of 0 is allowed; the first Add grows the array to the size needed.
            FCapacity = Capacity;
            Create_Array();
        }

        public ByteString(ByteString aByteString)
        {
            // Starts at the default capacity of 30 and grows to the source length if that is
            // larger.
            Create_Array();
            Add(aByteString);
        }

        public ByteString()
        {
            Create_Array();
        }

        #endregion public constructors

        #region string functions

       
        /// <summary>
        /// 
        /// 
        /// Преобразовывает ByteString в Unicode  string - не удобно видеть в отладчике
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Decodes with Encoding.Default, while SubString maps each byte straight to the char
            // with the same code. Text outside the single-byte range can therefore come out
            // differently from the two.
            return Encoding.Default.GetString(FArray,0,(int)FLength);
        }

        public string ToString(int startindex, int count)
        {
            return Encoding.Default.GetString(FArray, startindex, count);
        }

        public String ToHexString()
        {
            StringBuilder t = new StringBuilder();

            for (int i = 0; i < FLength; i++)
            {
                // Bytes 0x0A and 0xFF give "0A FF ", with a trailing space.
                t.Append(FArray[i].ToString("X2"));
                t.Append(' ');
            }

            return t.ToString();
        }

        public byte[] ToArray()
        {
            return SubArray(0, (int)Length);
        }

        #endregion string functions

        #region editing functions

   

        /// <summary>
        /// 
        /// Удаляет из строки с позиции startindex  элементы в количестве count
        /// 
        /// </summary>
        /// <param name="startindex"></param>
        /// <param name="count"></param>
        public void Remove(int startindex, int count)
        {
            // startindex must be below Length. When the removed range reaches the end, Length is
            // just cut: length 10 with Remove(7, 5) gives length 7. Otherwise the tail shifts
            // left: length 10 with Remove(2, 3) moves bytes 5 to 9 into 2 to 6 and leaves length
            // 7.
            if (startindex >= FLength) throw new Exception("invalid index ");

            if (count == 0) return;

            if (startindex + count >= FLength)
            {
                FLength = (uint)startindex;
                return;
            }

            for (int i = startindex + count; i < FLength; i++)
            {
                FArray[i - count] = FArray[i];
            }

            if (FLength - count >= 0)
            {
                FLength -= (uint)count;
            }
            else
            {
                FLength = 0;
            }

        }

        #endregion editing functions

        #region index

        /// <summary>
        /// Поиск в массиве байтов паранера string - аналог string.Indexof
        /// 
        /// РАБОТАЕТ очень медленно !
        /// 
        /// </summary>
        /// <param name="aString"></param>
        /// <returns></returns>
        public int IndexOf(string aString)
        {

            int index = -1;

            // Each char is compared by its low byte only, the same way Add(string...) stores text.
            // Here uint minus int is computed as long, so a longer pattern gives no wrap. Example:
            // length 5 and pattern 3 tries starts 0 to 2. An empty pattern returns 0 on a
            // non-empty buffer and -1 on an empty one.
            for (int i = 0; i < this.FLength; i++)
            {
                // if remain of buffer < size of search pattern than break
                if (i > (this.FLength - aString.Length)) break;

                // simple search
                Boolean find = true;

                // check compare 
                for (int k = 0; k < aString.Length; k++)
                {
                    if ((byte)(aString[k]) != FArray[i + k])
                    {
                        find = false;
                        break;
                    }
                }

                if (find)
                {

                    index = i;
                    return index;
                }
            }

            return index;

        }

        /// <summary>
        /// Основная функция поиска паттерна в массиве байтов.
        /// Аналог string.Indexof(), но для массива
        /// <br> </br>
        /// <br>
        /// Параметры :
        /// </br>
        ///
        /// <ul>
        /// <li>  byte[] aArray     - Массив байтов, который ищем</li>
        /// </ul>
        /// 
        /// <br>
        /// Возвращает индекс первого байта найденного паттерна. Если не
        /// найден - возвращает -1
        /// </br>
        /// 
        /// </summary>
        /// <param name="aArray"></param>
        /// <returns></returns>
        public int IndexOf(byte[] aArray)
        {
            int index = -1;

            for (int i = 0; i < this.FLength; i++)
            {
                // if remain of buffer < size of search pattern than break
                if (i > (this.FLength - aArray.Length)) break;

                // simple search
                Boolean find = true;

                // check compare 
                for (int k = 0; k < aArray.Length; k++)
                {
                    if (aArray[k] != FArray[i + k])
                    {
                        find = false;
                        break;
                    }
                }

                if (find)
                {

                    index = i;
                    return index;
                }

            }

            return index;
        }

        /// <summary>
        /// То-же что и IndexOf(byte[])  
        /// 
        /// <br ></br>
        /// Нахоит первое вхождение паттерна.
        /// </summary>
        /// <param name="aArray">   <li> Массив байтов, который ищем (паттерн)</li> </param>
        /// <returns> Возвращает индекс первого байта найденного паттерна. Если не
        /// найден - возвращает -1 </returns>
        public int IndexOf ( ByteString aArray )
        {
            int index = -1;

            // The long cast matters here. Length is uint, so uint minus uint would wrap when the
            // pattern is longer than the buffer.
            for (int i = 0; i < this.FLength; i++)
            {
                // if remain of buffer < size of search pattern than break
                if (i > ((long)this.FLength - aArray.Length)) break;

                // simple search
                Boolean find = true;

                // check compare 
                for (int k = 0; k < aArray.Length; k++)
                {
                    if (aArray[k] != FArray[i + k])
                    {
                        find = false;
                        break;
                    }
                }

                if (find)
                {

                    index = i;
                    return index;
                }

            }

            return index;
        }

        /// <summary>
        /// Поиск первого вхождения символа. То же что и  string.IndexOf()
        /// </summary>
        /// <param name="aByte"></param>
        /// <returns> <br>Индекс первого вхождения паттерна</br>
        /// <br>-1  -  вхождений не найдено</br>
        /// 
        /// </returns>
        public int IndexOf(byte aByte)
        {

            for (int i = 0; i < FLength; i++)
            {
                if (FArray[i] == aByte)
                    return i;
               
            }

            return -1;
        }

        #endregion
        #region add data

        public void Add(byte[] aArray, int startindex, int count)
        {

            // Room for count bytes is reserved first. Copying stops when the source runs out, and
            // Length counts only the bytes actually copied.
            Recreate_Array((UInt32)(FLength + count));

            uint start = FLength;
            for (int i = 0; i < count; i++)
            {
                if (startindex + i >= aArray.Length) return;
                FLength++;
                FArray[start + i] = aArray[startindex + i];
            }

        }
        public void Add(byte[] aArray)
        {

            Recreate_Array((uint)(FLength + aArray.Length));

            uint start = FLength;
            for (int i = 0; i < aArray.Length; i++)
            {
                FLength++;
                FArray[start + i] = aArray[i];
            }

        }

        public void Add(string aString, int startindex, int count)
        {
            Recreate_Array((uint)(FLength + count));

            uint start = FLength;
            for (int i = 0; i < count; i++)
            {
                if (startindex + i >= aString.Length) return;

                // Each char is cut to its low byte.
                FArray[start + i] = (byte)(aString[startindex + i]);
                FLength++;
            }

        }

    

        public void Add(byte aByte)
        {

            Recreate_Array( FLength + 1);

            FArray[FLength] = aByte;
            FLength++;

        }

        public void Add(ByteString aByteString)
        {
            uint count = aByteString.Length;
            Recreate_Array ( FLength + count);

            uint start = FLength;
            for (int i = 0; i < count; i++)
            {
                FArray[start + i] = aByteString.FArray[i];
                FLength++;
            }

        }

        public void Add(ByteString aByteString, int startindex, int count)
        {

            Recreate_Array((uint)(FLength + count));

            uint start = FLength;
            for (int i = 0; i < count; i++)
            {
                if (startindex + i >= aByteString.Length) return;

                FArray[start + i] = aByteString[startindex + i];
                FLength++;
            }

        }

        #endregion
        #region substring functions

        /// <summary>
        /// Возвращает массив байтов из строки , начиная с заданного индекса по заданному количеству
        /// 
        /// </summary>
        /// <param name="startindex">Начиная с какого индекса копировать</param>
        /// <param name="count">сколько байт скопировать</param>
        /// <returns></returns>
        /// 
        public byte[] SubArray(int startindex, int count)
        {
            byte[] aArray = null;

            // startindex equal to Length gives an empty array, and greater gives null. count is
            // clipped to the bytes left: length 10 with SubArray(8, 5) gives 2 bytes.
            if (startindex > FLength) return aArray;

            if (startindex + count > FLength)
            {
                aArray = new byte[FLength - startindex];
            }
            else
            {
                aArray = new byte[count];
            }

            for (int i = 0; i < aArray.Length; i++)
            {
                aArray[i] = FArray[startindex + i];
            }

            return aArray;
        }

        public string SubString ( int startindex, int count)
        {
            StringBuilder str = new StringBuilder("");
            // Past the end this gives "" rather than null. Each byte becomes the char with the
            // same code.
            if (startindex > FLength) return str.ToString();

            uint l = (uint)count;
            if (startindex + count > FLength)
            {
               l = (uint)(FLength - startindex);
            }


            for (int i  = 0; i < l; i++)
            {
                str.Append((char)FArray[startindex + i]);
            }

            return str.ToString();
        }

        public ByteString SubByteString ( int startindex , int count)
        {
            // Returns null when startindex is past Length. The result's capacity is count even
            // when fewer bytes are copied.
            if (startindex > FLength) return null;

            ByteString R = new ByteString((UInt32)count);

            uint c = (uint)count;
            if (startindex + count > FLength)
            {
                c = (uint)(FLength - startindex);
            }

            for (int i = 0; i < c; i++)
            {
                R.Add(FArray[startindex + i]);
            }

            return R;

        }



        #endregion substring

        #region insert

        public void Insert(byte[] aArray, int startindex1, int startindex2, int count)
        {
        }
        public void Insert(string aString, int startindex1, int startindex2, int count)
        {
        }

        public void Insert(byte aByte, int startindex1, int startindex2, int count)
        {
        }

        #endregion insert

        #region common functions

        public void Clear()
        {
            // Only Length is reset. The array and its capacity are kept for reuse.
            FLength = 0;
        }

        public Boolean IsEqual( ByteString aByteString)
        {
            // Compares only the first Length bytes, so capacity does not matter.
            if (Length != aByteString.Length) return false;

            for (int i = 0; i < Length; i++)
            {
                if (this[i] != aByteString[i]) return false;
            }

            return true;
        }

        #endregion common functions

        #region search & replace functions

        /// <summary>
        /// Основная функция поиска и
        /// </summary>
        /// <param name="search_pattern"> Искомый паттерн</param>
        /// <param name="new_pattern">    Паттерн copy в массив в случае если найден</param>
        /// <returns></returns>
        public Boolean Replace(ByteString search_pattern, ByteString new_pattern)
        {
            // Only equal-length patterns are accepted, so Length never changes. Only the first
            // match is overwritten.
            if (search_pattern.Length != new_pattern.Length) return false;

            int Index = this.IndexOf(search_pattern);
            if (Index == -1) return false;

            for (int i = 0; i < new_pattern.Length; i++ )
            {
                this.FArray[Index + i] = new_pattern[i];
            }

            return true;

        }

        public void Replace(int index, ByteString new_pattern)
        {
            // -1 is ignored so an IndexOf result can be passed straight in. Writes stop at Length
            // and never grow the string.
            if (index == -1) return;

            for (int i = 0; i < new_pattern.Length; i++ )
            {
                if (i + index >= this.FLength) return;
                FArray[index + i] = new_pattern[i];
            }
            
        }

        #endregion

        #region bit functions
        /// <summary>
        /// 
        /// Возвращает значение бита 
        /// 
        /// </summary>
        /// <param name="Bit_Number">Номер бита от 0 </param>
        /// <returns></returns>
        public byte GetBitValue(uint Bit_Number)
        {
            // Bit 0 is the lowest bit of byte 0. Bit 10 is byte 1 with mask 1 << 2 = 0x04. Bits
            // past Length read as 0.
            uint byte_number = Bit_Number / 8;

            if (byte_number >= FLength) return 0;


            byte R = (byte)((FArray[byte_number]) & ((1 << (int) (Bit_Number % 8 ))));

            if (R > 0) R = 1;

            return R;


        }

        public void SetBitValue(uint Bit_Number,byte Bit)
        {
            // Same bit numbering as GetBitValue. Bit values above 1 count as 1.
            uint byte_number = Bit_Number / 8;

            if (Bit > 1) Bit = 1;
            if (Bit > 0 )
                FArray[byte_number] = (byte) (FArray[byte_number] | ( 1 << ( (int) (Bit_Number % 8))));
            else
                FArray[byte_number] = (byte) (FArray[byte_number] & ~( 1 << ( (int) (Bit_Number % 8))));
          
        }

        #endregion

        #endregion public functions

        #region properties

        public uint Length
        {
            get { return FLength; }
        }

        public byte this[int index]
        {
            get
            {
                // Only indices below Length are valid. Bytes in spare capacity are not reachable
                // through the indexer.
                if (index < FLength)
                {
                    return FArray[index];
                }

                throw new Exception("invalid index");
            }
            set
            {
                if (index < FLength)
                {
                    FArray[index] = value;
                }
                else
                {
                    throw new Exception("invalid index");
                }
            }
        }

        #endregion properties

        #region public static
        public static UInt32 SizeOfByteStringList(List<ByteString> aList)
        {
            uint R = 0;
            for(int i = 0; i < aList.Count;i++)

            {
                // A null entry in the list throws here.
                R = R + aList[i].Length;
            }

            return R;
        }

        #endregion

    }
}
