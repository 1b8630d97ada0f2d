/*
 * Decides whether the program counts as sandbox-verified: it returns true only when
 * SimplSharpData.dat and SimplSharpCustomAttributesInterface.dll both exist in the program
 * directory. On Windows CE with firmware at or above 1.600.0000, the data file's signature must
 * also validate, unless the verification method is missing.
 */
using System;
using System.IO;
using Crestron.Infrastructure;
using Crestron.SimplSharp;

internal static class SandboxValidation
{
    internal static bool CheckSandbox()
    {
        bool sandboxVerified = false;

        string sandboxDataFilename = Path.Combine(InitialParametersClass.ProgramDirectory.ToString(), "SimplSharpData.dat");

        if (File.Exists(sandboxDataFilename))
        {
            var firstDataValidationVersion = new Version("1.600.0000");
            var doSandboxValidation = true;

            //only validate it for specified platforms
            if (InitialParametersClass.IsPlatformWindowsCe() &&
                firstDataValidationVersion <= InitialParametersClass.m_FirmwareVersionAsVersion)
            {
                // Starts false here so that any exception other than MissingMethodException skips
                // the library check and leaves the result false.
                doSandboxValidation = false;

                try
                {
                    // only do signature validation on firmware at or above the minimum required version
                    doSandboxValidation = VerifySandboxDat(sandboxDataFilename);
                }
                catch (MissingMethodException)
                {
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Notice("Sandbox verification method not available.");
                    }
                    // A missing verification method falls back to the library check alone, as on
                    // other platforms or older firmware.
                    doSandboxValidation = true;
                }
                catch (Exception e)
                {
                    ErrorLog.Error("Unable to verify integrity.");
                    if (InitialParametersClass.IsShowExtraDevEnabled)
                    {
                        ErrorLog.Error("CheckSandbox: {0}", e);
                    }
                }
            }

            // True on other platforms, on older firmware, or after a valid signature; the result
            // then rests only on whether the library file exists.
            if (doSandboxValidation)
            {
                // check to see if the exempt library is present
                var exemptLibraryPath = string.Format("{0}{1}SimplSharpCustomAttributesInterface.dll",
                                                      InitialParametersClass.ProgramDirectory,
                                                      Path.DirectorySeparatorChar);
                if (File.Exists(exemptLibraryPath))
                {
                    sandboxVerified = true;
                }
            }
        }

        return sandboxVerified;
    }

    private static bool VerifySandboxDat(string sandboxDataFilename)
    {
        bool returnValue = false;

        // Every exception from the signature check is logged and counted as a failed validation
        // rather than passed up to CheckSandbox.
        try
        {
            returnValue = FileSignatureUtilitiy.ValidateSignatureOfSandbox(sandboxDataFilename);
        }
        catch (Exception e)
        {
            ErrorLog.Error(string.Format("Unable to verify application: {0}", e.ToString()));
        }

        return returnValue;
    }
}
