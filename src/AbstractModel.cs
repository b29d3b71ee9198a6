using System;

/// <summary>
/// Abstract class for all models.
/// </summary>
public abstract class AbstractModel
{
		/// <summary>
		/// Only set, never cleared here.
		/// </summary>
		protected bool _isDirty;
		protected bool _isLoaded;

		protected AbstractModel ()
		{
		}

		public virtual bool IsDirty ()
		{
				return _isDirty;
		}

		public virtual void MarkDirty ()
		{
				_isDirty = true;
		}

		public virtual bool IsLoaded ()
		{
				return _isLoaded;
		}

		public virtual void Loaded ()
		{
				_isLoaded = true;
		}

		//Read from other model
		public virtual void copy (object obj)
		{
				// Subclasses that support copying must override this; calling it on a model
				// without an override always throws.
				throw new NotImplementedException ();
		}
}
