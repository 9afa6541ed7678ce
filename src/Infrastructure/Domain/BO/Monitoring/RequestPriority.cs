/*
 * Defines the two request priority levels and an extension that turns each level into its name as
 * text.
 */
namespace jalneLio.Domain.BO.Monitoring
{
   public enum RequestPriority
   {
      Default,
      High
   }

   public static class RequestPriorityExtensions
   {
      public static string ToName(this RequestPriority priority)
      {
         switch (priority)
         {
            case RequestPriority.Default:
               return nameof(RequestPriority.Default);
            case RequestPriority.High:
               return nameof(RequestPriority.High);
            // Values outside the declared members, such as a cast integer 5, fall back to
            // ToString, which yields "5".
            default:
               return priority.ToString();
         }
      }
   }
}
