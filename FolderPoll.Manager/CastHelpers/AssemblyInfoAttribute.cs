/*
 * Declares an attribute whose single string argument is accepted and discarded.
 */
using System;

namespace CastHelpers
{
	internal class AssemblyInfoAttribute : Attribute
	{
        public AssemblyInfoAttribute(string str)
        {

        }
	}
}
