/*
 * Loads assemblies stored as embedded resources and caches them by full name in a static
 * dictionary, from which Get returns them later. Load first loads the resource bytes directly. If
 * that throws, it writes the bytes to a file in the temp folder and loads from that path, reusing
 * an existing file whose SHA-1 hash matches.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;
using QuasaRo.Operations;

/// <summary>
/// EmbeddedAssembly 类定义
/// </summary>
public class EmbeddedAssembly
{
    /// <summary>
    /// Created by the first Load call and keyed by Assembly.FullName; because Add throws on a
    /// duplicate key, each assembly may be loaded only once.
    /// </summary>
    private static Dictionary<string, System.Reflection.Assembly> dic= null;

    public static void Load(string embeddedResource, string fileName)
    {
        if (dic == null)
            dic = new Dictionary<string, System.Reflection.Assembly>();

        byte[] ba = null;
        Assembly asm = null;

        using (System.IO.Stream stm = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource))
        {
            if (stm == null)
                throw new Exception(embeddedResource + StringOperations.GetDictionaryValues("geNotFoundInResource"));

            ba = new byte[(int)stm.Length];
            stm.Read(ba, 0, (int)stm.Length);
	        try
	        {
                asm = Assembly.Load(ba);
                dic.Add(asm.FullName,asm);
                return;
	        }
	        catch (Exception ex)
	        {
                LogUpdater.UpdateLogFile("Load:" + ex.Message, "");

				bool fileOk = false;

                // GetTempPath ends with a separator, so the file goes directly into the temp
                // folder under fileName.
                string tempFile = Path.GetTempPath() + fileName;
                
                using (var sha1 = new SHA1CryptoServiceProvider())
                {
                    // Both hashes are upper-case hex with the dashes removed, so equal content
                    // gives equal strings; a matching file is loaded as is, while a missing or
                    // different one is overwritten with the resource bytes.
                    string beforeHash = BitConverter.ToString(sha1.ComputeHash(ba)).Replace("-", string.Empty);

                    if (System.IO.File.Exists(tempFile))
                    {
                        byte[] bb = File.ReadAllBytes(tempFile);
                        string afterHash = BitConverter.ToString(sha1.ComputeHash(bb)).Replace("-", string.Empty);

                        if (beforeHash == afterHash)
                        {
                            fileOk = true;
                        }
                        else
                        {
                            fileOk = false;
                        }
                    }
                    else
                    {
                        fileOk = false;
                    }
                }

                if (!fileOk)
                {
                    File.WriteAllBytes(tempFile, ba);
                }

                asm = Assembly.LoadFile(tempFile);
                dic.Add(asm.FullName, asm);
	        }
        }
    }

    public static Assembly Get(string assemblyFullName)
    {
        if (dic== null || dic.Count ==0)
            return null;

        if (dic.ContainsKey(assemblyFullName))
            return dic[assemblyFullName];

        return null;
    }
}
