// Stand-in for the System Center Orchestrator Integration SDK (Microsoft.SystemCenter.Orchestrator.Integration):
// the attributes, interfaces and warning that the activities use. As in the real SDK these are interfaces only;
// the host (here stubs/RunbookServer) implements them.
using System;

namespace Microsoft.SystemCenter.Orchestrator.Integration
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public ActivityAttribute()
        {
        }

        public ActivityAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool ShowFilters { get; set; }
        public bool ShowInputs { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ActivityInputAttribute : Attribute
    {
        public bool Optional { get; set; }
        public bool PasswordProtected { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActivityMethodAttribute : Attribute
    {
    }

    public class ActivityWarning : Exception
    {
        public ActivityWarning()
        {
        }

        public ActivityWarning(string message)
            : base(message)
        {
        }

        public ActivityWarning(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public interface IActivity
    {
        void Design(IActivityDesigner designer);
        void Execute(IActivityRequest request, IActivityResponse response);
    }

    public interface IActivityDesigner
    {
        IActivityInputBuilder AddInput(string name);
        IActivityOutputBuilder AddOutput(string name);
    }

    public interface IActivityInputBuilder
    {
        IActivityInputBuilder NotRequired();
        IActivityInputBuilder PasswordProtect();
        IActivityInputBuilder WithDefaultValue(object value);
        IActivityInputBuilder WithComputerBrowser();
        IActivityInputBuilder WithFileBrowser();
        IActivityInputBuilder WithBooleanBrowser();
        IActivityInputBuilder WithDateTimeBrowser();
        IActivityInputBuilder WithListBrowser(params string[] values);
        IActivityInputBuilder WithEnumBrowser(Type enumType);
    }

    public interface IActivityOutputBuilder
    {
        IActivityOutputBuilder AsString();
        IActivityOutputBuilder AsDateTime();
        IActivityOutputBuilder WithDescription(string description);
    }

    public interface IActivityRequest
    {
        IInputCollection Inputs { get; }
    }

    public interface IInputCollection
    {
        bool Contains(string name);
        IInputValue this[string name] { get; }
    }

    public interface IInputValue
    {
        string AsString();
        T As<T>();
        short AsInt16();
        int AsInt32();
        bool AsBoolean();
    }

    public interface IActivityResponse
    {
        void Publish(string name, object value);
        void ReportErrorEvent(string summary, string details);
        void LogErrorMessage(string message);
    }
}
