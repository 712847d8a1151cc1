using System;

namespace App.Notifications {
    class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) { }
    }

    static class BuildInfo {
        public static readonly DateTime BuildDate = new DateTime(2024, 6, 27);
    }
}
