/*
 * Typed ArrayList wrappers for extra-field blocks and directory items whose index setters can fill
 * slots past Count, up to the current Capacity, so callers raise Capacity before assigning by
 * index.
 */
using System;
using System.Collections;

namespace ComponentAce.Compression.Archiver
{
	internal class ExtraFieldDataBlockArrayList
	{
		internal ArrayList fArray = new ArrayList();

		public int Length
		{
			get {return this.fArray.Count; }
		}

		public int	Capacity
		{
			get{return this.fArray.Capacity;}
			set{this.fArray.Capacity = value;}
		}

		public ExtraFieldDataBlock this[int index]
		{
			get{ return (ExtraFieldDataBlock) this.fArray[index];}
			// Writes are bounded by Capacity, not Count, and a new ArrayList starts at Capacity 0,
			// so every set throws until Capacity is raised. Example: with Count 2 and Capacity 8,
			// setting [5] adds nulls at 2, 3 and 4 and the value at 5, leaving Count 6.
			set
			{
				if (index > (this.fArray.Capacity-1))
					throw new ArgumentOutOfRangeException();
				else if (index == this.fArray.Count)
				{
					this.fArray.Insert(index, value); 
				}
				else if (index > this.fArray.Count)
				{
					for (int i=this.fArray.Count; i<index; i++)
						this.fArray.Add(null);
					this.fArray.Insert(index, value);
				}
				else
				{
					this.fArray[index] = value;
				}
			}
		}
	}

	internal class DirItemArrayList
	{
		internal ArrayList fArray;

		public DirItemArrayList()
		{
			this.fArray = new ArrayList();
		}

		public void RemoveAt(int index)
		{
			this.fArray.RemoveAt(index);
		}

		public void CopyFrom(DirItemArrayList from)
		{
			// The clone is shallow, so both lists share the same DirItem objects while later adds
			// and removes stay separate.
			this.fArray = (ArrayList)from.fArray.Clone();
		}

		public int Length
		{
			get {return this.fArray.Count; }
		}

		public int Capacity
		{
			get{return this.fArray.Capacity;}
			set
			{
				// ArrayList rejects a Capacity below Count, so the zero case empties the list
				// first.
				if (value == 0)
					this.fArray.Clear();
				this.fArray.Capacity = value;
			}
		}

		public DirItem this[int index]
		{
			get{ return (DirItem) this.fArray[index];}
			set
			{
				if (index > (this.fArray.Capacity-1))
					throw new ArgumentOutOfRangeException();
				else if (index == this.fArray.Count)
				{
					this.fArray.Insert(index, value); 
				}
				else if (index > this.fArray.Count)
				{
					for (int i=this.fArray.Count; i<index; i++)
						this.fArray.Add(null);
					this.fArray.Insert(index, value);
				}
				else
				{
					this.fArray[index] = value;
				}
			}
		}
	}
}
