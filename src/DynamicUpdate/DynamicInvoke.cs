/*
 * Loads a logic assembly at runtime and calls methods on a class inside it by name, with a
 * fallback to a direct service call. GetLatestDLL picks the DLL file, and GetClassReference loads
 * it, creates an instance of the requested class and caches both. The four-argument InvokeMethod
 * is the entry point: it reads the UseDynamicLogic app setting, then either goes through that
 * cache or calls AnswerCloudService.GetServiceData. Clear empties both caches, so the next lookup
 * picks a DLL file again.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Configuration;
using System.Runtime.CompilerServices;
using AnswerCloudDynamicLogic;
using AnswerCloudKnownObjects.enums;

namespace DynamicUpdate
{
    public class DynamicInvoke
    {
        /// <summary>
        /// Loaded assemblies, keyed by file stem.
        /// </summary>
        public static Hashtable AssemblyReferences = new Hashtable();

        /// <summary>
        /// One class instance per assembly key, so only the first class requested for an assembly
        /// is ever cached.
        /// </summary>
        public static Hashtable ClassReferences = new Hashtable();

        public static string LastLoadedAssemblyName = "velvaniaSearchLogic";

        /// <summary>
        /// Synchronized static methods lock on the type, so Clear and GetClassReference never
        /// interleave.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Clear()
        {
            AssemblyReferences.Clear();
            ClassReferences.Clear();
        }

        public class DynaClassInfo
        {
            public Type type;
            public Object ClassObject;

            public DynaClassInfo()
            {
            }
            public DynaClassInfo(Type t, Object c)
            {
                type = t;
                ClassObject = c;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static DynaClassInfo GetClassReference(string AssemblyName, string ClassName)
        {

            if (!ClassReferences.ContainsKey(AssemblyName))
            {
                string dllFile = GetLatestDLL();
                var fileNameParts = dllFile.Split('\\');
                var fileName = fileNameParts[fileNameParts.Length - 1];
                // Keeps the text before the first dot: "AnswerClowdDynamicLogic12.dll" becomes
                // "AnswerClowdDynamicLogic12".
                LastLoadedAssemblyName = fileName.Split('.')[0];
                AssemblyName = LastLoadedAssemblyName;

                if (!AssemblyReferences.ContainsKey(AssemblyName))
                {
                    Assembly dll = Assembly.LoadFile(dllFile);
                    AssemblyReferences.Add(AssemblyName, dll);
                }

                Assembly asmObj = (Assembly)AssemblyReferences[AssemblyName];
                foreach (Type type in asmObj.GetTypes())
                {
                    if (type.IsClass == true)
                    {
                        // The first matching class in GetTypes order wins, and it needs a public
                        // parameterless constructor for Activator.CreateInstance.
                        if (type.FullName.EndsWith("." + ClassName))
                        {
                            DynaClassInfo ci = new DynaClassInfo(type, Activator.CreateInstance(type));
                            ClassReferences.Add(AssemblyName, ci);
                            return ci;
                        }

                    }
                }
                throw new Exception("could not instantiate class");
            }
            return (DynaClassInfo)ClassReferences[AssemblyName];
        }

        private static string GetLatestDLL()
        {
            string latestDLLnameAndPath = "";
            if (System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\SearchEngins"))
            {
                string[] filesArr = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + @"\SearchEngins", "AnswerClowdDynamicLogic*.dll");
                if (filesArr.Length > 0)
                {
                    // Starting at -1 lets a file with no digits, which scores 0, still be chosen.
                    int latestNumber = -1;
                    foreach (var fileNameAndPath in filesArr)
                    {
                        // All digits in the file name are joined, so "Logic12.dll" gives 12; a
                        // long digit run can overflow int.Parse and throw.
                        var fileNumber = GetNumberFromString(System.IO.Path.GetFileName(fileNameAndPath));
                        if (fileNumber > latestNumber)
                        {
                            latestDLLnameAndPath = fileNameAndPath;
                            latestNumber = fileNumber;
                        }
                    }
                    return latestDLLnameAndPath;
                }
            }
            // Used when the folder is missing or holds no matching files.
            return AppDomain.CurrentDomain.BaseDirectory + @"\bin\AnswerClowdDynamicLogic.dll";
        }

        private static int GetNumberFromString(string s)
        {
            string numbers = "";
            for (int i = 0; i < s.Length; i++)
            {
                int num = 0;
                if (int.TryParse(s[i].ToString(), out num))
                {
                    numbers += s[i];
                }
            }
            // A name with no digits scores 0.
            if (numbers != "")
                return int.Parse(numbers);
            else
                return 0;
        }

        public static object InvokeMethod(DynaClassInfo ci, string MethodName, object[] args)
        {
            // The caller's args array is passed as is, so the target method gets the request type
            // and the search objects at the same positions.
            return ci.type.InvokeMember(MethodName,
              BindingFlags.InvokeMethod,
              null,
              ci.ClassObject,
              args);
        }

        public static object InvokeMethod(string AssemblyName, string ClassName, string MethodName, object[] args)
        {
            // These casts run before the setting is checked, so on both paths args needs at least
            // two items, with args[0] naming a RequestType member and args[1] being an object[].
            RequestType reqType = (RequestType)Enum.Parse(typeof(RequestType), args[0].ToString());
            object[] searchObjects = (object[])args[1];
            if (ConfigurationManager.AppSettings["UseDynamicLogic"] != null && ConfigurationManager.AppSettings["UseDynamicLogic"].ToLower() != "false")
            {
                DynaClassInfo ci = GetClassReference(AssemblyName, ClassName);
                return InvokeMethod(ci, MethodName, args);
            }
            else
                return new AnswerCloudService().GetServiceData(reqType, searchObjects);

        }
    }
}
