/*
 * Holds a salutation's name and optional gender; its text form is the trimmed name.
 */
using System;

using ZENREREX.Core;
using ZENREREX.Core.UI;

namespace ZENREREX.Mobile
	{
	public class Salutation : ObjectBase
		{
		public string Name {get; set;}
		public ContactGenders? Gender {get; set;}

		public override string ToString() 
			{
			return Text.Trim(this.Name);
			}
		}
	}
