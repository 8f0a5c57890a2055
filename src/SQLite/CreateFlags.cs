/*
 * Table-creation options combined as bit flags in one value.
 */
using System;
using System.Linq.Expressions;

namespace SQLite
{
	/// <summary>
	/// AllImplicit is 3, which is ImplicitPK 1 OR ImplicitIndex 2; AutoIncPK 4 is its own bit, so 7
	/// asks for all three.
	/// </summary>
	[Flags]
	public enum CreateFlags
	{
		None 			= 0,
		ImplicitPK 		= 1,	// create a primary key for field called 'Id' (Orm.ImplicitPkName)
		ImplicitIndex 	= 2,	// create an index for fields ending in 'Id' (Orm.ImplicitIndexSuffix)
		AllImplicit		= 3,	// do both above

		AutoIncPK 		= 4		// force autoincrement on primary key
	}
}
