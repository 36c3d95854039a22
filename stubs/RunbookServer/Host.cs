// Stand-in for the Orchestrator runbook server's host: finds an activity by its [Activity] name and runs it,
// implementing the SDK's designer, request and response.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.SystemCenter.Orchestrator.Integration;

namespace RunbookServer
{
    public static class Host
    {
        // Runs the activity named activityName of the assembly with the inputs given, and gives back what it published.
        public static IDictionary<string, object> Run(string assemblyName, string activityName, IDictionary<string, string> inputs)
        {
            object activity = Activator.CreateInstance(FindActivity(Assembly.Load(new AssemblyName(assemblyName)), activityName));
            Designer designer = new Designer();
            Response response = new Response();

            IActivity designed = activity as IActivity;
            if (designed != null)
            {
                designed.Design(designer);
                designed.Execute(new Request(designer.Values(inputs)), response);
                return response.Published;
            }

            foreach (PropertyInfo property in activity.GetType().GetProperties())
            {
                ActivityInputAttribute input = (ActivityInputAttribute)Attribute.GetCustomAttribute(property, typeof(ActivityInputAttribute));
                if (input != null)
                {
                    IActivityInputBuilder declared = designer.AddInput(property.Name);
                    if (input.Optional)
                    {
                        declared.NotRequired();
                    }
                }
            }
            foreach (KeyValuePair<string, string> value in designer.Values(inputs))
            {
                // Each value is set as a string, so an input property of another type fails here,
                // where Orchestrator converts the text to the property's type.
                activity.GetType().GetProperty(value.Key).SetValue(activity, value.Value, null);
            }
            foreach (MethodInfo method in activity.GetType().GetMethods())
            {
                if (Attribute.IsDefined(method, typeof(ActivityMethodAttribute)))
                {
                    try
                    {
                        method.Invoke(activity, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            // Properties marked ActivityOutput are never read, so a declarative activity publishes
            // nothing here, whereas Orchestrator publishes those properties after its method runs.
            return response.Published;
        }

        static Type FindActivity(Assembly assembly, string activityName)
        {
            foreach (Type type in assembly.GetTypes())
            {
                ActivityAttribute activity = (ActivityAttribute)Attribute.GetCustomAttribute(type, typeof(ActivityAttribute));
                if (activity != null && activity.Name == activityName)
                {
                    return type;
                }
            }
            throw new ArgumentException(assembly.GetName().Name + " has no activity named " + activityName);
        }

        class Designer : IActivityDesigner
        {
            Dictionary<string, Input> inputs = new Dictionary<string, Input>();

            public IActivityInputBuilder AddInput(string name)
            {
                Input input = new Input();
                inputs[name] = input;
                return input;
            }

            public IActivityOutputBuilder AddOutput(string name)
            {
                return new Output();
            }

            // The value of each declared input: the one given, else its default. Stops on a name that is not
            // declared and on a required input without a value.
            public Dictionary<string, string> Values(IDictionary<string, string> given)
            {
                foreach (string name in given.Keys)
                {
                    if (!inputs.ContainsKey(name))
                    {
                        throw new ArgumentException("The activity has no input named " + name);
                    }
                }
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (KeyValuePair<string, Input> input in inputs)
                {
                    string value;
                    if (!given.TryGetValue(input.Key, out value))
                    {
                        value = input.Value.DefaultValue;
                    }
                    if (value != null)
                    {
                        values[input.Key] = value;
                    }
                    else if (input.Value.Required)
                    {
                        throw new ArgumentException("The required input " + input.Key + " has no value");
                    }
                }
                return values;
            }
        }

        class Input : IActivityInputBuilder
        {
            public bool Required = true;
            public string DefaultValue;

            public IActivityInputBuilder NotRequired()
            {
                Required = false;
                return this;
            }

            public IActivityInputBuilder WithDefaultValue(object value)
            {
                DefaultValue = Convert.ToString(value, CultureInfo.InvariantCulture);
                return this;
            }

            /// <summary>
            /// In Orchestrator these choices shape the input's form in the designer; here this one
            /// and the browser choices below change nothing.
            /// </summary>
            public IActivityInputBuilder PasswordProtect()
            {
                return this;
            }

            public IActivityInputBuilder WithComputerBrowser()
            {
                return this;
            }

            public IActivityInputBuilder WithFileBrowser()
            {
                return this;
            }

            public IActivityInputBuilder WithBooleanBrowser()
            {
                return this;
            }

            public IActivityInputBuilder WithDateTimeBrowser()
            {
                return this;
            }

            public IActivityInputBuilder WithListBrowser(params string[] values)
            {
                return this;
            }

            public IActivityInputBuilder WithEnumBrowser(Type enumType)
            {
                return this;
            }
        }

        class Output : IActivityOutputBuilder
        {
            public IActivityOutputBuilder AsString()
            {
                return this;
            }

            public IActivityOutputBuilder AsDateTime()
            {
                return this;
            }

            public IActivityOutputBuilder WithDescription(string description)
            {
                return this;
            }
        }

        class Request : IActivityRequest, IInputCollection
        {
            Dictionary<string, string> values;

            public Request(Dictionary<string, string> values)
            {
                this.values = values;
            }

            public IInputCollection Inputs
            {
                get { return this; }
            }

            public bool Contains(string name)
            {
                return values.ContainsKey(name);
            }

            public IInputValue this[string name]
            {
                get { return new InputValue(values.ContainsKey(name) ? values[name] : ""); }
            }
        }

        class InputValue : IInputValue
        {
            string text;

            public InputValue(string text)
            {
                this.text = text;
            }

            public string AsString()
            {
                return text;
            }

            public T As<T>()
            {
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }

            public short AsInt16()
            {
                return short.Parse(text, CultureInfo.InvariantCulture);
            }

            public int AsInt32()
            {
                return int.Parse(text, CultureInfo.InvariantCulture);
            }

            public bool AsBoolean()
            {
                return bool.Parse(text);
            }
        }

        class Response : IActivityResponse
        {
            public Dictionary<string, object> Published = new Dictionary<string, object>();

            public void Publish(string name, object value)
            {
                Published[name] = value;
            }

            public void ReportErrorEvent(string summary, string details)
            {
                // Orchestrator records the error as an event of the runbook server; this stub only
                // writes it to standard error.
                Console.Error.WriteLine(summary + ": " + details);
            }

            public void LogErrorMessage(string message)
            {
                Console.Error.WriteLine(message);
            }
        }
    }
}
