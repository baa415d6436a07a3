/*
 * Exception types that carry the SQLite result code and are created through static New factories,
 * since their constructors are protected. The not-null variant can also report which mapped
 * columns held null on the object being written.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLite4Unity3d
{
	/// <summary>
	/// Represents exceptions raised from SQLite errors.
	/// </summary>
	public class SQLiteException : Exception
	{
		/// <summary>
		/// The result error code from the SQLite command.
		/// </summary>
		public SQLite3.Result Result { get; private set; }

		protected SQLiteException (SQLite3.Result r, string message) : base(message)
		{
			Result = r;
		}

		public static SQLiteException New (SQLite3.Result r, string message)
		{
			return new SQLiteException (r, message);
		}
	}

	/// <summary>
	/// Represents the result of a constraint that has been violated.
	/// </summary>
	public class NotNullConstraintViolationException : SQLiteException
	{
		public IEnumerable<TableMapping.Column> Columns { get; protected set; }
		protected NotNullConstraintViolationException (SQLite3.Result r, string message) 
			: this (r, message, null, null)
		{
			
		}
		protected NotNullConstraintViolationException (SQLite3.Result r, string message, TableMapping mapping, object obj) 
			: base (r, message)
		{
			if (mapping != null && obj != null) {
				// The query is deferred: it reads values from obj only when Columns is enumerated,
				// so later changes to obj show up in it. Without both a mapping and an object,
				// Columns stays null.
				this.Columns = from c in mapping.Columns
					where !c.IsNullable && c.GetValue (obj) == null
					select c;
			}
		}
		/// <summary>
		/// The new modifier hides the base factory, so calling New on this type returns the derived
		/// exception.
		/// </summary>
		public static new NotNullConstraintViolationException New (SQLite3.Result r, string message)
		{
			return new NotNullConstraintViolationException (r, message);
		}
		public static NotNullConstraintViolationException New (SQLite3.Result r, string message, TableMapping mapping, object obj)
		{
			return new NotNullConstraintViolationException (r, message, mapping, obj);
		}

		/// <summary>
		/// Wraps an existing SQLite error, keeping its code and message, and adds the null-column
		/// check.
		/// </summary>
		public static NotNullConstraintViolationException New (SQLiteException exception, TableMapping mapping, object obj)
		{
			return new NotNullConstraintViolationException(exception.Result, exception.Message, mapping, obj);
		}
	}
}
