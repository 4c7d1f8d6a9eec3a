using System;
using System.ComponentModel;
using System.Reflection;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Types
{
  /// <summary>
  /// A centralized class for use when we need to perform an type conversion between types that are supported by third-party
  /// BCL provided type conversion engines.
  /// </summary>
  public static class BclTypeConverter
  {
    /// <summary>
    /// Creates a new diagnostics logger for the current type, using <see cref="LogManager.GetLogger(Type)"/> as its factory.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Extends the <see cref="System.String"/> type with a type conversion extension method that reports whether the
    /// conversion succeeded, and is capable of performing multiple type conversions.
    /// </summary>
    public static bool TryConvertTo<TDestination>(this string s, out TDestination conversionResult)
    {
      Logger.Info("Begin");

      var returnValue = false;

      try
      {
        // Path 1: We'll first see if the conversion can be made by calling System.Convert.ChangeType.

        try
        {
          // A failure of any kind here is caught just below, so the TypeDescriptor route still
          // gets its turn. A string that ChangeType accepts never reaches it.
          conversionResult = (TDestination)Convert.ChangeType(s, typeof(TDestination));
          returnValue = true;

          return returnValue;
        }
        catch (Exception ex)
        {
          // Note: We need to handle any and all possible exceptions in this case.

          Logger.Debug("Initial conversion attempt failed, will try a secondary conversion path. Please see exception details for more information.", ex);
        }

        // Path 2: Will see if we can perform a destination-side conversion via TypeDescriptor.

        if (TypeDescriptor.GetConverter(typeof(TDestination)).CanConvertFrom(typeof(string)))
        {
          // An exception from ConvertFrom or from the cast is not caught on this path, so it lands
          // in the outer catch and the method returns false instead of throwing.
          conversionResult = (TDestination)TypeDescriptor.GetConverter(typeof(TDestination)).ConvertFrom(s);
          returnValue = true;

          return returnValue;
        }

        // This is reached only when neither route applies, and then the result is default, for
        // example 0 for int or null for a reference type.
        conversionResult = default(TDestination);
        returnValue = false;

        return returnValue;
      }
      catch (Exception ex)
      {
        Logger.Info("Conversion failed. Please see exception details for more information.", ex);

        conversionResult = default(TDestination);
        returnValue = false;

        return returnValue;
      }
      finally
      {
        // This runs on every exit, including the early returns above, so each call logs exactly
        // one End with its true or false result.
        Logger.Info("End, result: {0}", returnValue);
      }
    }

    /// <summary>
    /// Extends the <see cref="System.String"/> type with a type conversion extension method that throws when the
    /// conversion fails, and is capable of performing multiple type conversions.
    /// </summary>
    public static TDestination ConvertTo<TDestination>(this string s)
    {
      Logger.Info("Begin");

      try
      {
        // Path 1: We'll first see if the conversion can be made by calling System.Convert.ChangeType.

        try
        {
          // Any exception here, including a failed cast, is swallowed so that the TypeDescriptor
          // route can still run.
          TDestination returnValue = (TDestination)Convert.ChangeType(s, typeof(TDestination));
          Logger.Debug("Conversion succeeded.");

          return returnValue;
        }
        catch (Exception ex)
        {
          // Note: We need to handle any and all possible exceptions in this case.

          Logger.Debug("Initial conversion attempt failed, will try a secondary conversion path. Please see exception details for more information.", ex);
        }

        // Path 2: Will see if we can perform a destination-side conversion via TypeDescriptor.

        if (TypeDescriptor.GetConverter(typeof(TDestination)).CanConvertFrom(typeof(string)))
        {
          TDestination returnValue = (TDestination)TypeDescriptor.GetConverter(typeof(TDestination)).ConvertFrom(s);
          Logger.Debug("Conversion succeeded.");

          return returnValue;
        }

        // When neither route can handle the type, this throw is also logged by the catch below and
        // then rethrown to the caller.
        throw new ArgumentOutOfRangeException("This method was unable to complete the conversion requested to type " + typeof(TDestination).AssemblyQualifiedName + ".");
      }
      catch (Exception ex)
      {
        Logger.Info("Conversion failed. Please see exception details for more information.", ex);

        // A bare rethrow keeps the original stack trace of whichever route failed.
        throw;
      }
      finally
      {
        Logger.Info("End");
      }
    }
  }
}
