/*
 * Keeps the in-memory list of archive directory entries. DirItem holds one entry's metadata, data
 * source and state flags. DirArray stores these with bounds-checked access, a capacity that grows
 * in doubling steps, a fresh copy of extra fields whenever an item is set, and lookup by name. Its
 * count is held in ItemCount, apart from the list's own length. The indexer, deletion and tag
 * clearing all check against that count, and Assign and DeleteItem change it through the Count
 * setter.
 */
using ComponentAce.Compression.Exception;
using System;
using System.IO;

namespace ComponentAce.Compression.Archiver
{
    internal class DirItem
    {
        public ZipCentralDir CentralDir;
        public string Name;
        public string OldName;
        public string Comment;
        public bool bHugeFile;
        public Zip64ExtendedInfo Zip64ExtInfo;
        public bool Modified;
        public string Password;
        public Stream stream;
        public bool bDestroyStream;
        public int Position;
        public bool Tagged;
        public string SrcFileName;
        public ExtraFieldDataBlockArrayList ExtraFields = new ExtraFieldDataBlockArrayList();
        
        public byte CompressionMode;
        public ProcessOperation Operation;
        
        public DirItem()
        {
            // Comment, Password and SrcFileName start empty rather than null; Name and OldName
            // stay null until they are assigned.
            Comment = "";
            Password = "";
            SrcFileName ="";
        }
    }

    internal class DirArray
    {
        internal DirItemArrayList FItems;
        internal int AllocBy;
        internal int deAllocBy;
        internal int MaxAllocBy;
        internal int AllocItemCount;
        internal int ItemCount;

        internal void SetItem(int Index, DirItem Value)
        {
            if ((Index < 0) || (Index >= this.Count))
                throw ExceptionBuilder.Exception(ArchiverExceptionEnum.DirArraySetItem);
            // The stored item is Value itself, so its extra fields are copied from the list it had
            // into new blocks of their own.
            ExtraFieldDataBlockArrayList SourceExtraFields = Value.ExtraFields;
            FItems[Index] = Value;
            // When the new item has no extra-field list, it is stored as given and nothing is
            // copied.
            if (FItems[Index].ExtraFields != null)
            {
                FItems[Index].ExtraFields = new ExtraFieldDataBlockArrayList();
                FItems[Index].ExtraFields.Capacity = SourceExtraFields.Length;
                for (int i = 0; i < SourceExtraFields.Length; i++)
                {
                    FItems[Index].ExtraFields[i] = new ExtraFieldDataBlock();
                    FItems[Index].ExtraFields[i].headerID = SourceExtraFields[i].headerID;
                    FItems[Index].ExtraFields[i].dataSize = SourceExtraFields[i].dataSize;
                    FItems[Index].ExtraFields[i].pData = new byte[FItems[Index].ExtraFields[i].dataSize];
                    Array.Copy(SourceExtraFields[i].pData, 0, FItems[Index].ExtraFields[i].pData, 0, FItems[Index].ExtraFields[i].dataSize);
                }
            }
        }

        internal DirItem GetItem(int Index)
        {
            if ((Index < 0) || (Index >= this.Count))
                throw ExceptionBuilder.Exception(ArchiverExceptionEnum.DirArrayGetItem);
            // Returns the stored object itself, so changes made through it show in the list.
            return FItems[Index];
        }

        public DirItem this[int index]
        {
            get { return GetItem(index); }
            set { SetItem(index, value); }
        }

        public int Count
        {
            get { return GetCount(); }
            set { SetCount(value); }
        }

        public DirArray()
        {
            FItems = new DirItemArrayList();
            this.ItemCount = 0;
            this.AllocBy = 500;
            this.deAllocBy = 100;
            this.MaxAllocBy = 10000;
            this.AllocItemCount = 0;
        }

        ~DirArray()
        {
            FItems = null;
        }

        internal void SetCount(int Value)
        {
            if (Value > this.AllocItemCount)
            {
                // Doubling comes before use, so the first growth reserves 1000 slots, not 500. For
                // Value 10 from 0, AllocItemCount becomes 1000; a later Value of 1001 doubles the
                // step to 2000 and gives 3000. The step stops growing at MaxAllocBy.
                this.AllocBy *= 2;
                if (this.AllocBy > this.MaxAllocBy)
                    this.AllocBy = this.MaxAllocBy;
                if (this.AllocItemCount + this.AllocBy > Value)
                    this.AllocItemCount += this.AllocBy;
                else
                    this.AllocItemCount = Value;
                FItems.Capacity = this.AllocItemCount;
            }
            else
            {
                // Shrinking to a nonzero count changes only ItemCount and keeps the capacity; only
                // a count of zero drops extra fields and releases the capacity.
                if (Value == 0)
                {
                    // Only the items the list really holds; a slot may be empty.
                    for (int i = Value; i < FItems.Length; i++)
                    {
                        if (FItems[i] != null && FItems[i].ExtraFields != null && FItems[i].ExtraFields.Length != 0)
                            FItems[i].ExtraFields = null;
                    }
                    FItems.Capacity = Value;
                    this.AllocItemCount = Value;
                }
            }
            this.ItemCount = Value;
        }

        internal int GetCount()
        {
            return this.ItemCount;
        }

        public void Assign(DirArray da)
        {
            // The count is set first, so capacity is grown before the entries are copied.
            this.Count = da.Count;
            FItems.CopyFrom(da.FItems);
        }

        public void DeleteItem(int index)
        {
            if ((index < 0) || (index >= this.Count))
                throw ExceptionBuilder.Exception(ArchiverExceptionEnum.DirArrayDeleteItem);
            FItems.RemoveAt(index);
            // This goes through SetCount, so deleting the last remaining item also resets the
            // capacity and AllocItemCount to zero.
            this.Count--;
        }

        public void ClearTags()
        {
            for (int i = 0; i < this.Count; i++)
                FItems[i].Tagged = false;
        }

        public bool FileExists(string FileName, ref int ItemNo)
        {
            bool Result = false;
            for (int i = 0; i < this.ItemCount; i++)
                if (FileName.CompareTo(FItems[i].Name) == 0)
                {
                    Result = true;
                    ItemNo = i;
                    break;
                }
            return Result;
        }
    }
}
