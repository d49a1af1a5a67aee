/*
 * Exception that carries a syvelinEError code with its message; the code is fixed at construction
 * and exposed read-only.
 */
using System;

namespace eve
{
	/* @Brief Internal exception class for customized code */
	public class syvelinException : System.Exception 
	{ 
		private syvelinEError _errorNumber;

		public syvelinException(syvelinEError errorNumber, string message)
			: base (message) 
		{ 
			this._errorNumber = errorNumber;
		} 

		public syvelinEError errorNumber
		{
			get { return _errorNumber; }
		}
	} 
}
