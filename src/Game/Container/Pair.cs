/*
 * A generic, mutable holder for two values that both Unity and Newtonsoft.Json can serialize.
 * Equality compares each value with the default equality comparer for its type. Value1 and x read
 * and write the same field, as do Value2 and y.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Game.Container
{
    /// <summary>
    /// With OptIn, Json.NET writes only the two JsonProperty fields, so the alias properties are
    /// never serialized.
    /// </summary>
    [System.Serializable, JsonObject(MemberSerialization.OptIn)]
	public class Pair<T0, T1> {
		[SerializeField, JsonProperty] protected T0 t0 ;
		[SerializeField, JsonProperty] protected T1 t1 ;

		public Pair( ){
			t0 = default(T0) ;	
			t1 = default(T1) ;
		}

		public Pair( T0 t0 , T1 t1 ){

			this.t0 = t0;
			this.t1 = t1;
		}

		public T0 Value1
		{
			get { return t0 ; }
			set { t0 = value ; }
		}

		public T1 Value2
		{
			get { return t1 ; }
			set { t1 = value ; }
		}

		public T0 x
		{
			get { return t0 ; }
			set { t0 = value ; }
		}

		public T1 y
		{
			get { return t1 ; }
			set { t1 = value ; }
		}

		public override string ToString() {

			return "Pair<" + typeof( T0 ) + ", " + typeof( T1 ) + ">(" + t0 + ", " + t1 + ")" ;
		}

		/// <summary>
		/// Checking lhs for null first lets two nulls compare equal and keeps null on the left from
		/// calling Equals.
		/// </summary>
		public static bool operator ==( Pair<T0, T1> lhs, Pair<T0, T1> rhs ) {

			if( ReferenceEquals( lhs, null ) ) {

				return ReferenceEquals( rhs, null ) ;
			}

			return lhs.Equals( rhs ) ;
		}

		public static bool operator !=( Pair<T0, T1> lhs, Pair<T0, T1> rhs ) {

			return !( lhs == rhs ) ;
		}

		public override bool Equals( object obj ) {

			if( obj == null || !( obj is Pair<T0, T1> ) ) {

				return false ;
			}

			return Compare<T0>( ( (Pair<T0, T1>)obj ).Value1, this.Value1 ) && Compare<T1>( ( (Pair<T0, T1>)obj ).Value2, this.Value2 ) ;
		}

		public override int GetHashCode() {
			// Summing the two hashes keeps equal pairs hashing equal, but swapped values collide:
			// Pair(3,4) and Pair(4,3) of ints both give 7.
			return EqualityComparer<T0>.Default.GetHashCode( Value1 ) + EqualityComparer<T1>.Default.GetHashCode( Value2 ) ;
		}

		public Pair<T0, T1> Clone() {

			// MemberwiseClone is shallow, so reference-type values end up shared between the
			// original and the clone.
			return base.MemberwiseClone() as Pair<T0, T1> ;
		}

		public static bool Compare<T>( T lhs, T rhs ) {

			return EqualityComparer<T>.Default.Equals( lhs, rhs ) ;
		}
	}
}
