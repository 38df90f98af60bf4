using System;
using System.Data;
using System.Reflection;

using Sony.RaldaVo.Kernel.Database;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// This class acts as the base for all classes which have database
	/// persistence behavior.
	/// </summary>
	[Serializable]
	public abstract class PersistentObject
	{
		#region Data members
		/// <summary>
		/// A per-instance sequence number for debugging; it plays no part in persistence.
		/// </summary>
		public int DEBUG_ID;
		/// <summary>
		/// Shared by all subclasses and incremented without locking, so objects created on
		/// different threads could get the same number.
		/// </summary>
		static int debugId = 1;
		#endregion

		#region Constructors - none public

		public PersistentObject()
		{
			DEBUG_ID = debugId++;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Get the primary key of the related persistent object (or object list).
		/// Must belong to a class like List (Sony.RaldaVo.Kernel.Database) 
		/// which inherits from PersistentRelationship.
		/// </summary>
		/// <param name="fieldInfo">Field info for the related field.</param>
		/// <returns>primary key as scalar type</returns>
		public virtual object GetForeignKeyValue( FieldInfo fieldInfo ) 
		{
			// Base version returns the raw field value; subclasses override this where the field
			// holds a related object and not a key.
			return fieldInfo.GetValue( this );
		}

		/// <summary>
		/// Sets the objct for relationship.
		/// </summary>
		/// <param name="fieldInfo">Field info for the related field.</param>
		/// <param name="relatedObj">The related object.</param>
		public virtual void SetForeignKeyValue( FieldInfo fieldInfo, object relatedObj ) 
		{
			fieldInfo.SetValue( this, relatedObj );
		}


		/// <summary>
		/// Used to retrieve the type safe database identifier regardless of 
		/// whether the underlying field is NullableInt or an int type (or 
		/// even string?)
		/// </summary>
		/// <param name="fieldInfo">
		/// Reflection FieldInfo related to the database id.</param>
		/// <returns name="dbId">
		/// This type cast will fail if the primary key is not one of scalar
		/// types likes int or NullableInt.
		/// </returns>
		public virtual object GetDbIdentity( FieldInfo fieldInfo )
		{
			// Returns the field value boxed and unconverted; the caller casts it to the key's real
			// type.
			return fieldInfo.GetValue( this );
		}

		#endregion

	}
}
