/*
 * Finds the newest logic DLL on disk, loads it once, creates one instance of a named class from
 * it, and calls methods on that instance by name. Both caches are static, so the loaded code is
 * shared by every request until Clear empties them and the next lookup reloads from disk. A config
 * switch bypasses this and calls the compiled-in service directly.
 */
using System;
using System.Configuration;

namespace AnswerCloudServer.DynamicUpdate
{
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.Remoting;
    using AnswerCloudKnownObjects;
    using AnswerCloudDynamicLogic;




    public class DynamicInvoke
    {
        /// <summary>
        /// Both tables are keyed by the name of the file actually loaded, and are shared by every
        /// request; GetClassReference and Clear take turns on them.
        /// </summary>
        public static Hashtable AssemblyReferences = new Hashtable();
        public static Hashtable ClassReferences=new Hashtable();
        /// <summary>
        /// Starts as the plain base name and is overwritten with the file name of each assembly
        /// loaded, so callers that pass it back find the cached entry.
        /// </summary>
        public static string LastLoadedAssemblyName = "AnswerClowdDynamicLogic";
        public class DynaClassInfo {
            public Type type;
            public object ClassObject;
            public DynaClassInfo() { }
            public DynaClassInfo(Type t, object c) {
                type = t;
                ClassObject = c;
            }
        }
        /// <summary>
        /// Synchronized static methods lock on the type, so Clear cannot run in the middle of a
        /// lookup that is filling the tables.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Clear() { 
            AssemblyReferences.Clear();
            ClassReferences.Clear();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static DynaClassInfo GetClassReference(string AssemblyName, string ClassName) {

            if (!ClassReferences.ContainsKey(AssemblyName)) { 
                //get location of latest dll
                var s = GetLatestDLL();
                // Takes the last path segment and cuts at the first dot, so
                // ...\bin\AnswerClowdDynamicLogic3.dll becomes AnswerClowdDynamicLogic3, which
                // replaces the caller's name as the cache key.
                LastLoadedAssemblyName= s.Split('\\')[s.Split('\\').Length-1].Split('.')[0];
                AssemblyName = LastLoadedAssemblyName;
                //load assembly
                Assembly a;
                if(!AssemblyReferences.ContainsKey(AssemblyName)) {
                   a= Assembly.LoadFile(s);
                   AssemblyReferences.Add(AssemblyName, a);
                }
                else
                    a= (Assembly)AssemblyReferences[AssemblyName];
               
                //fetch class info
                var types = a.GetTypes();
                for (int i = 0; i < types.Length; i++)
                {
                    var t = types[i];
                    if (t.IsClass)
                        if (t.FullName.EndsWith("." + ClassName)) {
                            var c = new DynaClassInfo(t, Activator.CreateInstance(t));
                            ClassReferences.Add(AssemblyName, c);
                            return c;
                        }
                }
               
                    throw new Exception("could not instantiate class");
            }
           
            
            return (DynaClassInfo)ClassReferences[AssemblyName];
        }
        private static string GetLatestDLL() {
            // Folders are tried in this order, and the first one that exists and holds a matching
            // file decides, even if a later folder has a higher number.
            var paths=new String[]{"\\SearchEngins","\\bin","\\"};

            for (int i = 0; i < paths.Length; i++)
            {
                if (Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + paths[i]))
                {
                    var filesArr = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + paths[i], "AnswerClowdDynamicLogic*.dll");
                    if (filesArr.Length > 0)
                    {
                        string FileName = "";
                        int selectednumb = -1;
                        foreach (string f in filesArr)
                        {
                            // Every digit in the file name counts, so "Logic12.dll" ranks as 12
                            // and beats "Logic9.dll"; a file with no digits scores 0.
                            int fileNumber = GetNumberFromString(Path.GetFileName(f));
                            // Strict comparison keeps the first file on a tie, and the start value
                            // of -1 lets a file with no digits (score 0) still be chosen.
                            if (fileNumber > selectednumb)
                            { FileName = f; selectednumb = fileNumber; }
                        }
                        return FileName;
                    }
                }
            }

            // Reached only when none of the folders exists or holds a match.
            EventLog.WriteEntry("Application Error", "AnswerCloudDynamicLogic not found in ether searchengine, bin or application directories", EventLogEntryType.Information);
            throw new System.AccessViolationException("AnswerCloudDynamicLogic not found in ether searchengine, bin or application directories");
        }
        private static int  GetNumberFromString(string s) {
            string tot="";
            for (int i = 0; i < s.Length; i++)
            {
                int num = 0;
                if (int.TryParse(s[i].ToString(), out num))
                {
                    tot += s[i];
                }
            }
            if (tot!="") return int.Parse(tot);
            return 0;
        }

        public static object InvokeMethod(string AssemblyName,string ClassName, string MethodName,object[] args ) {
            // The first argument is parsed from its string form into a RequestType and the second
            // is cast to object[] on both paths, so args must hold a request type first and an
            // object array second, even when the call goes through reflection.
            AnswerCloudKnownObjects.enums.RequestType reqType = (AnswerCloudKnownObjects.enums.RequestType)Enum.Parse(typeof(AnswerCloudKnownObjects.enums.RequestType), args[0].ToString());
            object[] parms = (object[])args[1];
            
            // Dynamic loading is used only when UseDynamicLogic is set and is not "false" in any
            // letter case; a missing key falls back to the compiled-in service.
            if (ConfigurationManager.AppSettings["UseDynamicLogic"] != null && ConfigurationManager.AppSettings["UseDynamicLogic"].ToLower() != "false")
            {
                DynaClassInfo ci = GetClassReference(AssemblyName,ClassName);
                return InvokeMethod(ci, MethodName, args);
            }
            else {
                return new AnswerCloudService().GetServiceData(reqType, parms);
            }
        }
        private static object  InvokeMethod(DynaClassInfo ci, string MethodName, object[] args)
        {

                // args is passed whole, so the target method receives the request type and the
                // parameter array as its two arguments.
                return ci.type.InvokeMember(MethodName,
                                 BindingFlags.InvokeMethod,
                                 null,
                                 ci.ClassObject,
                                 args);
        }

    }
}
