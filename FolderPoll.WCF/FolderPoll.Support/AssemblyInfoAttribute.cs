/*
 * Attribute whose constructor takes a string and discards it, storing nothing.
 */
using System;

namespace FolderPoll.Support
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
