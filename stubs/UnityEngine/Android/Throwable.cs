// Stand-ins for java.lang.Throwable and java.lang.StackTraceElement.
using System.Text;

namespace UnityEngine.Java
{
    [JavaClass("java.lang.Throwable")]
    internal class Throwable
    {
        private readonly string message;
        private StackTraceElement[] stackTrace = new StackTraceElement[0];

        public Throwable(string message)
        {
            this.message = message;
        }

        public void setStackTrace(StackTraceElement[] stackTrace)
        {
            this.stackTrace = stackTrace;
        }

        /// <summary>
        /// Java's toString gives only the class name and message, with no ": " when the message is
        /// null; this stub also appends each stack frame, as printStackTrace prints it.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder("java.lang.Throwable: " + message);
            foreach (StackTraceElement element in stackTrace)
            {
                text.Append("\n\tat ").Append(element);
            }
            return text.ToString();
        }
    }

    [JavaClass("java.lang.StackTraceElement")]
    internal class StackTraceElement
    {
        private readonly string declaringClass;
        private readonly string methodName;
        private readonly string fileName;
        private readonly int lineNumber;

        public StackTraceElement(string declaringClass, string methodName, string fileName, int lineNumber)
        {
            this.declaringClass = declaringClass;
            this.methodName = methodName;
            this.fileName = fileName;
            this.lineNumber = lineNumber;
        }

        public override string ToString()
        {
            string place = lineNumber == -2 ? "Native Method" : fileName == null ? "Unknown Source" : lineNumber >= 0 ? fileName + ":" + lineNumber : fileName;
            return declaringClass + "." + methodName + "(" + place + ")";
        }
    }
}
