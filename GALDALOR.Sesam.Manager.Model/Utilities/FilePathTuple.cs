/*
 * Holds a path relative to the workspace together with the actual path, with value equality over
 * both strings.
 */
namespace GALDALOR.Sesam.Manager.Model.Utilities
{
	/// <summary>
	/// the Absolute Path and the path which relative to workspace
	/// </summary>
	public class FilePathTuple
	{
		public string PathInWorkspace { get; set; } 
		public string ActualPath { get; set; } 
		/// <summary>
		/// True when both strings are equal by ordinal, case-sensitive comparison, including when
		/// both are null.
		/// </summary>
		public bool IsInWorkspaceFolder()
		{
			return string.Equals(PathInWorkspace,ActualPath);
		}
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((FilePathTuple) obj);
		}

		protected bool Equals(FilePathTuple other)
		{
			return string.Equals(PathInWorkspace, other.PathInWorkspace) && string.Equals(ActualPath, other.ActualPath);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Null strings hash as 0; unchecked lets the multiply by 397 wrap instead of
				// throwing.
				return ((PathInWorkspace != null ? PathInWorkspace.GetHashCode() : 0)*397) ^ (ActualPath != null ? ActualPath.GetHashCode() : 0);
			}
		}
	}
}
