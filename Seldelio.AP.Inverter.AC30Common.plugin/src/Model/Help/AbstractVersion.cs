using System;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Help
{
   /// <summary>
   /// Class provides a NuGet like support to specify versions.
   /// </summary>
   abstract class AbstractVersion
   {
      protected AbstractVersion()
      {
      }

      /// <summary>
      /// Parses a version string in NuGet Like format (selected wildcard supported)
      /// </summary>
      /// <param name="st">the version string</param>
      /// <returns>Version object</returns>
      public static AbstractVersion Parse(string st)
      {
         if (st == null)
         {
            throw new ArgumentNullException("st");
         }
         // A bare "=" asks for the same version as the container and is checked before trimming,
         // so " = " is not read this way.
         if (st == "=")
         {
            return new SameAsContainerVersion();
         }

         var tokens = st.Trim().Split('.');
         try
         {
            // A trailing "*" is a wildcard, for example "1.2.*" gives NewestVersion(1, 2) and "*"
            // gives NewestVersion().
            if (tokens[tokens.Length - 1] == "*")
            {
               switch (tokens.Length)
               {
                  case 1:
                     return new NewestVersion();
                  case 2:
                     return new NewestVersion(int.Parse(tokens[0]));
                  case 3:
                     return new NewestVersion(int.Parse(tokens[0]), int.Parse(tokens[1]));
                  case 4:
                     return new NewestVersion(int.Parse(tokens[0]), int.Parse(tokens[1]), int.Parse(tokens[2]));
                  default:
                     throw new FormatException("Too many components");
               }
            }
            switch (tokens.Length)
            {
               case 1:
                  // A single number without a wildcard is rejected; an exact version needs at
                  // least major.minor.
                  throw new FormatException("Too few components");
               case 2:
                  return new ExactVersion(int.Parse(tokens[0]), int.Parse(tokens[1]));
               case 3:
                  return new ExactVersion(int.Parse(tokens[0]), int.Parse(tokens[1]), int.Parse(tokens[2]));
               case 4:
                  return new ExactVersion(int.Parse(tokens[0]), int.Parse(tokens[1]), int.Parse(tokens[2]), int.Parse(tokens[3]));
               default:
                  throw new FormatException("Too many components");
            }
         }
         catch (ArgumentOutOfRangeException e)
         {
            throw new FormatException("One component is out of range",e);
         }
      }
   }
}
