/*
 * Fills the public properties of a given object from a command line string, using
 * CommandLineArgAttribute to mark which properties are options. The CommandLineMgr constructor
 * scans the object once with reflection and builds one case-insensitive regex per marked property.
 * Parse then strips the application name, repeatedly matches and removes each option, calls the
 * property setter with the converted value, and returns whatever text is left. The instance keeps
 * state between Parse calls, namely the accumulated string array values and whether each option
 * was set, and GetUsageMessage shows the application name only after Parse has run.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Sony.RaldaVo.Tools
{
    // This attribute is applied to property           
    // It allows the property to be populated with a value from an argument           
    // The name of the argument is specified in the Name field of the attributes properties      
    // The description of the argument is specified in the Description property of the attribute
    // Required field specifies whether or not the argument is required.       
    [AttributeUsage(AttributeTargets.Property)]       
    public class CommandLineArgAttribute : Attribute
    {           
        private string name;               
        private string description;  
        private bool isRequired;               
        /// <summary>
        /// Name is the option text matched after a leading '-' or '/', ignoring case, and it is put
        /// into a regular expression unescaped, so regex metacharacters in it act as pattern
        /// syntax; IsRequired makes Parse throw when the option never appears.
        /// </summary>
        public CommandLineArgAttribute(string name, string description, bool isRequired)      
        {                          
            this.name = name;  
            this.description = description;               
            this.isRequired = isRequired;       
        }

        public string Name           
        {                          
            get { return name; }       
        }               
        public string Description           
        {         
            get { return description; }          
        }
       
        public bool IsRequired
        {                          
            get { return isRequired; }       
        }
    }

    public class CommandLineMgr           
    {       
        private class CommandLineArgInfo
        {
            public CommandLineArgAttribute attribute;
            public MethodInfo propertySetterMethod;
            public Type propertyType;
            public object targetObject;            
            public Regex regex;                   
            /// <summary>
            /// Stays true after the first match, even across later Parse calls on the same
            /// instance, so it also satisfies IsRequired for those calls.
            /// </summary>
            public bool setAtLeastOnce;           
            /// <summary>
            /// Holds every value collected so far for a string[] property; each match copies it
            /// into an array one element longer, so values build up over repeated options and over
            /// repeated Parse calls.
            /// </summary>
            public string[] values = new string[0];
        }

        private IList argInfoList; // of type CommandLineArgInfo       
        private string appName;
        /// <summary>
        /// Only members returned by GetMembers, the public ones, are examined; each marked property
        /// needs a public setter taking a string, string[], int or bool, otherwise construction
        /// throws.
        /// </summary>
        public CommandLineMgr(object argumentAttributeSource)       
        {
            argInfoList = new ArrayList();
            // Find all the class memebers
            MemberInfo[] memberList = argumentAttributeSource.GetType().GetMembers();
            // Step throuhg all the class members and find the properties
            for (int i = 0; i < memberList.Length; i++)
            {
                // If the member is a property
                if (memberList[i] is PropertyInfo)
                {
                    // The true argument makes inherited attributes count as well.
                    object[] attributeArray = memberList[i].GetCustomAttributes(true);
                    if (attributeArray.Length > 0)
                    {
                        foreach (Attribute attribute in attributeArray)
                        {
                            if (attribute is CommandLineArgAttribute)
                            {
                                CommandLineArgInfo info = new CommandLineArgInfo();
                                info.attribute = (CommandLineArgAttribute)attribute;
                                PropertyInfo propertyInfo = (PropertyInfo)memberList[i];
                                info.propertySetterMethod = propertyInfo.GetSetMethod();
                                // The property type comes from the setter's only parameter and
                                // decides both the shape of the regex and the conversion done in
                                // Parse.
                                info.propertyType = info.propertySetterMethod.GetParameters()[0].ParameterType;
                                info.targetObject = argumentAttributeSource;
                                argInfoList.Add(info);
                                // Only the first CommandLineArgAttribute on a property is used;
                                // any further ones are ignored.
                                break;
                            }
                        }
                    }
                }
            }

            foreach (CommandLineArgInfo info in argInfoList)
            {
                // The option must start at the beginning or after whitespace and begin with '-' or
                // '/', and optPatternC requires whitespace or the end after it, so '/v' does not
                // match inside '/verbose'.
                string optPatternA = "(\\s|^)(?<name>(-|/)(";
                string optPatternC = "(?=(\\s|$))";
                string optPatternD;
                // String options take '=' or ':' (each with optional spaces) or plain whitespace
                // before the value, which is either quoted text up to the next quote or a run of
                // non-space characters, so '/out = "a b"' yields 'a b'. Int values run up to the
                // next whitespace, and bool options carry no value.
                if (info.propertyType == typeof (string) || info.propertyType == typeof (string[]))
                    optPatternD = ")(=\\s*|\\s+|:\\s*))((\")(?<value>.+?)(\")|(?<value>(\\S|_)+))";
                else if (info.propertyType == typeof (int))
                    optPatternD = ")(=\\s*|\\s+|:\\s*))((?<value>(-|\\+).+?)|(?<value>.+?))";
                else if (info.propertyType == typeof (bool))
                    optPatternD = "))";
                else
                    throw new ArgumentException("Command line arguments of type " + info.propertyType.Name +
                                                " are not supported.");
                // ExplicitCapture keeps only the named groups 'name' and 'value', which Parse
                // reads.
                info.regex = new Regex(optPatternA + info.attribute.Name + optPatternD + optPatternC,
                                          RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
            }
        }
        /// <summary>
        /// Expects the whole process command line with the program path first. For example
        /// '"C:\app\tool.exe" /v /out:x.txt rest' sets appName to 'tool.exe', a bool option v to
        /// true and a string option out to 'x.txt', and returns 'rest'.
        /// </summary>
        public string Parse(string commandLine)           
        {                          
            // Capture the name of the application.
            Regex regex = new Regex("((\"(?<appname>.+?)\")|(?<appname>\\S+))");
            // The first token, quoted or not, is taken as the program; a line with no non-space
            // character fails here and goes to the else branch.
            Match match = regex.Match(commandLine);
            if (match.Success)
            {
                commandLine = regex.Replace(commandLine, "", 1); // replace first match with empty string (ie remove appName from the commandLine)
                Group appNameGroup = match.Groups["appname"];
                // Only the part after the last backslash is kept as appName.
                int adLast = appNameGroup.Value.LastIndexOf('\\');
                appName = (adLast == -1) ? appNameGroup.Value : appNameGroup.Value.Substring(adLast + 1);

                // Now look for each command line argument.
                int argInfoIndex = 0;                          
                // The index advances only when an option no longer matches, so the same option is
                // tried again after each removal. Every occurrence is consumed: the last one wins
                // for string, int and bool, and all are kept for string[].
                while (argInfoIndex < argInfoList.Count)               
                {
                    CommandLineArgInfo info = (CommandLineArgInfo)argInfoList[argInfoIndex];
                    match = info.regex.Match(commandLine);
                    if (match.Success)                     
                    {
                        // Removing the matched text, including its leading whitespace, keeps it
                        // out of the returned remainder and lets the next Match find a later
                        // occurrence.
                        commandLine = info.regex.Replace(commandLine, "", 1);
                        object[] param = new object[1];
                        if (info.propertyType == typeof(string))
                        {
                            string newValue = match.Groups["value"].Value;
                            param[0] = newValue;                                                                                     
                        }
                        else if (info.propertyType == typeof(string[]))
                        {
                            string[] newValues = new string[info.values.Length + 1];
                            Array.Copy(info.values, 0, newValues, 0, info.values.Length);
                            string newValue = match.Groups["value"].Value;
                            newValues[info.values.Length] = newValue;
                            info.values = newValues;
                            param[0] = newValues;
                        }
                        else if (info.propertyType == typeof(int))
                        {
                            string newValue = match.Groups["value"].Value;
                            try
                            {
                                // A '0x' or '0X' prefix selects hex, so '0x1F' becomes 31;
                                // otherwise a leading sign is allowed, so '-5' becomes -5. Either
                                // parse error is rethrown as ArgumentException naming the option.
                                if (newValue.StartsWith("0x") || newValue.StartsWith("0X"))
                                {
                                    newValue = newValue.Remove(0, 2);
                                    param[0] = int.Parse(newValue, System.Globalization.NumberStyles.HexNumber);
                                }
                                else
                                    param[0] = int.Parse(newValue, System.Globalization.NumberStyles.Integer);
                            }
                            catch (System.FormatException ex)
                            {
                                throw new ArgumentException("Argument " + info.attribute.Name + " with value " +
                                                            newValue +
                                                            " cannot be converted to an int due to formatting problems.",
                                                            ex);
                            }
                            catch (System.OverflowException ex)
                            {
                                throw new ArgumentException("Argument " + info.attribute.Name + " with value " +
                                                            newValue +
                                                            " cannot be converted to an int due to overflow.",
                                                            ex);
                            }
                        }
                        else if (info.propertyType == typeof(bool))
                        {
                            param[0] = true;
                        }
                        else
                        {
                            throw new ArgumentException("Command line arguments of type " + info.propertyType.Name + " are not supported.");
                        }
                        // The setter runs once per occurrence, so an option given twice sets its
                        // property twice.
                        info.propertySetterMethod.Invoke(info.targetObject, param);
                        info.setAtLeastOnce = true;
                    }
                    else
                    {
                        // no match
                        if (info.attribute.IsRequired && !info.setAtLeastOnce)
                            throw new ArgumentException("Required argument " + info.attribute.Name + " not present.");
                        // A bool option not seen in this or any earlier Parse call is set to false
                        // explicitly, overwriting whatever default the property held.
                        if (!info.setAtLeastOnce && info.propertyType == typeof(bool))
                        {
                            object[] param = new object[1];
                            param[0] = false;
                            info.propertySetterMethod.Invoke(info.targetObject, param);
                        }
                        argInfoIndex++;
                    }
                }
            }
            else
            {
                throw new ArgumentException(
                    "Unexpected command line - should be entire command line from System.Environment.CommandLine.");
            }
            // Text that no option claimed, such as plain file names, is returned for the caller to
            // handle.
            return commandLine.Trim();
        }

        public void PrintUsage()      
        {
            Console.WriteLine(GetUsageMessage()); 
        }

        /// <summary>
        /// Lists every option as '/name', a tab, 'required' or 'optional', a tab and the
        /// description, one per CRLF line; the name in the header is empty until Parse has run.
        /// </summary>
        public string GetUsageMessage()
        {
            StringBuilder usage = new StringBuilder(1024);
            usage.Append(string.Format("usage: {0}\r\n", appName));
            usage.Append("\r\n");
            foreach (CommandLineArgInfo info in argInfoList)
            {
                usage.Append(string.Format("/{0}\t{1}\t{2}", info.attribute.Name, (info.attribute.IsRequired ? "required" : "optional"), info.attribute.Description));
                usage.Append("\r\n");
            }
            return usage.ToString();
        }
    }
}
