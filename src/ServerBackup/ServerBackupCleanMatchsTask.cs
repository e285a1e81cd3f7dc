/*
 * Runs a cleanup of matches of one cleaning type through the backup service via TaskTool, then
 * routes the outcome to the server. A task error takes precedence over the response's own error
 * message, and either one reports a cleaning failure. A null response with no error also counts as
 * a failure. Only a non-null response without an error reaches DgMatchsCleaned.
 */
using System.Threading.Tasks;
using ClientServer;
using Tools;

namespace ServerBackup
{
    public static class ServerBackupCleanMatchsTask
    {
        public static void Execute(ClassicServer server, DgCleaningType dgCleaningType)
        {
            TaskTool.RunTaskAsync<CleanedDgMatchsResponse>(delegate { return Run(dgCleaningType); },
                                                           $"{nameof(ServerBackupCleanMatchsTask)}",
                                                           delegate(string taskErrorMessage,
                                                                    CleanedDgMatchsResponse result)
                                                           {
                                                               // Example: a task error "timeout" together with a
                                                               // response error "x" reports "timeout". With no task
                                                               // error and a null result this is null, so control
                                                               // falls through to the null-result branch below.
                                                               string errorMessage =
                                                                   taskErrorMessage ?? result?.ErrorMessage;
                                                               if (errorMessage != null)
                                                               {
                                                                   ClassicServer.DgMatchCleaningFailed(
                                                                       dgCleaningType, errorMessage);
                                                                   return;
                                                               }

                                                               if (result != null)
                                                                   server.DgMatchsCleaned(dgCleaningType, result);
                                                               else
                                                                   ClassicServer.DgMatchCleaningFailed(
                                                                       dgCleaningType,
                                                                       "Aucune réponse n'a été retournée.");
                                                           });
        }

        /// <summary>
        /// Wrapper that gives TaskTool a delegate returning the service call's task.
        /// </summary>
        private static async Task<CleanedDgMatchsResponse> Run(DgCleaningType dgCleaningType)
        {
            return await ServerBackupTool.TryCleanDgMatchs(dgCleaningType);
        }
    }
}
