using System;

namespace FolderPoll.Manager.Annotations
{
    /// <summary>
    /// ASP.NET MVC decorates line with this attribute to indicate a code block which defines a content which should be rendered in a specific place of a layout markup.
    /// Actually, it can be applied to any method having single string parameter.
    /// Resharper gives such methods a special treatment: razor sections become immediately available in findusages, gotodeclaration, refactorings etc.
    /// If applied to a virtual method, all its overrides will be also treated as sections.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }
}
