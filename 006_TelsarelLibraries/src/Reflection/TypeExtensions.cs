/*
 * Gets and sets a named field on an object through reflection on a supplied Type. GetField called
 * with just a name finds public fields only and returns null for any other name. In that case the
 * SetValue or GetValue call that follows fails with NullReferenceException.
 */
using System;
using System.Reflection;

namespace Telsarel.Libraries.Reflection
{
    public static class TypeExtensions
    {
        public static void SetValue( this Type t, object instance, string fieldName, object value )
        {
            if ( t == null ) { throw new ArgumentNullException( nameof( t ) ); }
            if ( instance == null ) { throw new ArgumentNullException( nameof( instance ) ); }
            if ( fieldName == null ) { throw new ArgumentNullException( nameof( fieldName ) ); }

            t.GetField( fieldName ).SetValue( instance, value );
        }

        public static T GetValue<T>( this Type t, object instance, string fieldName )
        {
            if ( t == null ) { throw new ArgumentNullException( nameof( t ) ); }
            if ( instance == null ) { throw new ArgumentNullException( nameof( instance ) ); }
            if ( fieldName == null ) { throw new ArgumentNullException( nameof( fieldName ) ); }

            // Casts the untyped result: a mismatched type throws InvalidCastException, and a null
            // field value cast to a value type T throws NullReferenceException.
            var retVal = (T) GetValue( t, instance, fieldName );
            return retVal;
        }

        public static object GetValue( this Type t, object instance, string fieldName )
        {
            if ( t == null ) { throw new ArgumentNullException( nameof( t ) ); }
            if ( instance == null ) { throw new ArgumentNullException( nameof( instance ) ); }
            if ( fieldName == null ) { throw new ArgumentNullException( nameof( fieldName ) ); }

            var retVal = t.GetField( fieldName ).GetValue( instance );
            return retVal;
        }
    }
}
