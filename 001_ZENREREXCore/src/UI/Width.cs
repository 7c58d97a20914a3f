namespace ZENREREX.Core.UI
{
	/// <summary>
	/// A width in pixels. Converts to and from int both ways; null counts as 0.
	/// </summary>
	public sealed class Width
	{
		private readonly int value;

		public Width(int value)
		{
			this.value = value;
		}

		public static Width Zero { get { return new Width(0); } }

		public static implicit operator int(Width width)
		{
			return width is null ? 0 : width.value;
		}

		public static implicit operator Width(int value)
		{
			return new Width(value);
		}

		/// <summary>
		/// Equal when both are null or both have the same value.
		/// </summary>
		public static bool operator ==(Width a, Width b)
		{
			if (a is null || b is null)
				return a is null && b is null;
			return a.value == b.value;
		}

		public static bool operator !=(Width a, Width b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Width && this == (Width)obj;
		}

		public override int GetHashCode()
		{
			return value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
