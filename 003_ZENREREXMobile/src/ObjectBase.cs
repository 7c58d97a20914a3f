/*
 * Base types for data objects: a nullable modification marker, a Guid-based identity and an icon
 * hash turned into an image each time it is read. Equals, GetHashCode and the == and != operators
 * all compare Guids with null treated as Guid.Empty, so two objects without Guids count as equal.
 * IsEmpty reports exactly that unassigned state.
 */
using System;
using System.Runtime.Serialization;

namespace ZENREREX.Mobile
{
	public class ObjectWithoutGuidBase
	{
		[IgnoreDifference]
		public ModificationTypes? ModificationType { get; set; }
		
		/// <summary>
		/// Objects without an identity are always empty; ObjectBase and its subclasses override
		/// this.
		/// </summary>
		[IgnoreDataMember]
		public virtual bool IsEmpty { get { return true; } }
	}
	
	public class ObjectBase : ObjectWithoutGuidBase
	{
		public Guid? Guid { get; set; }
		
		[IgnoreDataMember]
		public override bool IsEmpty { get { return (Guid ?? System.Guid.Empty) == System.Guid.Empty; } }
		
		public override bool Equals(object obj)
		{
			if (obj == this) return true;
			if (obj == null) return false;
			
			// Any ObjectBase subclass qualifies, so an offer and an order that share a Guid
			// compare equal here.
			if (obj is ObjectBase)
			{
				if ((Guid ?? System.Guid.Empty) == (((ObjectBase)obj).Guid ?? System.Guid.Empty)) return true;
			}
			
			return false;
		}

		public override int GetHashCode()
		{
			return (Guid ?? System.Guid.Empty).GetHashCode();
		}

		public static bool operator == (ObjectBase a, ObjectBase b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
			return ((a.Guid ?? System.Guid.Empty) == (b.Guid ?? System.Guid.Empty));
		}

		public static bool operator !=(ObjectBase a, ObjectBase b)
		{
			if (ReferenceEquals(a, b)) return false;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return true;
			return ((a.Guid ?? System.Guid.Empty) != (b.Guid ?? System.Guid.Empty));
		}
	}
	
	public class ObjectWithImageBase : ObjectBase
	{
		[IgnoreDifference]
		public string IconHash { get; set; }
		
		[IgnoreDataMember]
		public Core.UI.Image Image { get {
			return Client.ImageFromHash(IconHash);
		} }
	}
}
