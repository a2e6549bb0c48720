using System;

namespace System.Data.SQLite
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    public sealed class AssemblySourceIdAttribute : Attribute
    {
        private string sourceId;

        public AssemblySourceIdAttribute(string value)
        {
            this.sourceId = value;
        }

        public String SourceId
        {
            get { return this.sourceId; }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    public sealed class AssemblySourceTimeStampAttribute : Attribute
    {
        private string sourceTimeStamp;

        public AssemblySourceTimeStampAttribute(string value)
        {
            this.sourceTimeStamp = value;
        }

        public string SourceTimeStamp
        {
            get { return this.sourceTimeStamp; }
        }
    }
}
