// Stand-in for Xamarin.Mac's Foundation.RegisterAttribute, so the project's macOS code runs on Linux. It only records
// the Objective-C class name; nothing is registered with a runtime.
using System;

namespace Foundation;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterAttribute : Attribute
{
    public RegisterAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
