/*
 * Stand-in for the namespaces of the host's console log and configuration libraries, which
 * CrestronAuthentication/Authentication.cs imports without using a type of theirs.
 */
namespace Crestron.Console.Logs { }
namespace Crestron.Logos.CrestronConfiguration { }
