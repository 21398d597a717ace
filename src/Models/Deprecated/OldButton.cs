/*
 * Holds a single OldButtonType value that data-contract, Unity and XML serializers can write under
 * the element name Button; equality, hash code and ordering all depend on Type alone, and ToString
 * renders JSON.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Assets.Scripts.Core.Extension;
using UnityEngine;

namespace Assets.Scripts.Models.Deprecated
{
	[Serializable]
	[DataContract] 
	[XmlRoot(ElementName = "Button")]
	public sealed class OldButton : IEquatable<OldButton>, IComparable<OldButton>
	{
		/// <summary>Represents what this <see cref="Button"/> is, see <see cref="OldButtonType"/> values.</summary>
		[DataMember][SerializeField][XmlElement] public OldButtonType Type;

		public override string ToString()
		{
			return this.ToJson();
		}

		public bool Equals(OldButton other)
		{
			if (ReferenceEquals(other, this)) { return true; }
			if (other == null) { return false; }
			return Type == other.Type;
		}

		public int CompareTo(OldButton other)
		{
			// A null argument gives -1, so non-null buttons sort ahead of null ones.
			if (other == null) return -1;
			return Type.CompareTo(other.Type);
		}

		public override bool Equals(object other)
		{
			return Equals(other as OldButton);
		}

		public override int GetHashCode()
		{
			return Type.GetHashCode();
		}
	}
}
