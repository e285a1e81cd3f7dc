/*
 * Provides one shared platform object plus static helpers for app lifecycle, web links, log
 * sending and update prompts. Get lazily builds and caches a single instance, and callers read
 * device, OS and build details through its abstract members. Virtual members supply no-op, false
 * or null defaults that subclasses can replace. The log and update helpers branch on
 * PlatformTool.IsMobile: mobile goes through an email or the store page, while desktop opens the
 * log folder or asks to open a download page and then quits through CloseApp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using TalreLia;
using TalreLia.connection.clientserver;
using Tools;
using Modal;
using TMPro;
using ClientServer;
using Game;
using Utils;

namespace Platforms
{
    public abstract class PlatformDependant
    {
        private static PlatformDependant _platformDependant;

        /// <summary>
        /// The first call creates the instance and later calls return the same object. No platform
        /// check is made here, so every platform gets the Mac.MacDependant implementation.
        /// </summary>
        public static PlatformDependant Get()
        {
            if (_platformDependant != null)
                return _platformDependant;
            
            _platformDependant = new Mac.MacDependant();
            
            return _platformDependant;
        }

        public string DeviceName => Environment.MachineName;
        public abstract string DeviceType { get; }
        public abstract int CpuHash { get; }
        public abstract int VolumeHash { get; }
        public abstract string MachineGuid { get; }
        public abstract string DeviceModel { get; }
        public abstract string OsType { get; }
        public abstract string OsTypeStr { get; }
        public abstract int BuildNumber { get; }
        public abstract string BaseAppParentFolder { get; }
        public abstract string UniqueId { get; }
        public abstract string DownloadFileStorageFolderPath { get; }

        /// <summary>
        /// This is false only when PlatformTool reports macOS; every other device type counts as
        /// available.
        /// </summary>
        public static bool IsFirebaseAvailable => PlatformTool.DeviceType != Utils.DeviceType.MacOs;
        /// <summary>
        /// Application.version is read through ThreadTool.GetOnMainThread, so this can be read from
        /// background work such as the licence database check, which uses AppFullVersion while
        /// running off the main thread.
        /// </summary>
        protected static string AppPublicVersion =>
            ThreadTool.GetOnMainThread(() => UnityEngine.Device.Application.version);

        /// <summary>
        /// For example, version "2.1.0" with BuildNumber 57 gives "2.1.0 (build 57)".
        /// </summary>
        public string AppFullVersion => AppPublicVersion + " (build " + BuildNumber + ")";
        public virtual string DeploymentId => null;
        public virtual string GetFileAccessDiagnostic(string filePath) => null;
        public virtual bool CanLogLock => false;
        public virtual bool IsSomeInstanceOpenYet => false;
        /// <summary>
        /// This counts processes that share the current process's name. The current process is one
        /// of them, so a count above one means another copy is running.
        /// </summary>
        protected static bool IsSomeDesktopInstanceOpenYet =>
            Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1;
        public static bool IsQuitAllowed { get; set; }

        public static void CloseApp()
        {
            // The flag is raised before Application.Quit is called, so it is already true while
            // the quit proceeds.
            IsQuitAllowed = true;
            UnityEngine.Device.Application.Quit();
        }
        
        public static void OpenWebPage(string url)
        {
            UnityEngine.Device.Application.OpenURL(url);
        }

        public static void SendEmailTo(string emailAddress)
        {
            // This relies on the OS handling a mailto: URL, typically by opening the default mail
            // client.
            OpenWebPage("mailto:" + emailAddress);
        }

        public virtual void UpdateWindowTitle(string title) { }
        public virtual void BringWindowToFront() { }
        public virtual void MakeWindowBlink() { }

        public virtual void TryKillServerProcess() { }

        public void MakeVibrate()
        {
        }

        public Pair<string, int> MatchIdNotificationInfo { get; set; }

        /// <summary>
        /// The base version reports that there is no launch notification and sets both outputs to
        /// null.
        /// </summary>
        public virtual bool TryGetLaunchNotificationData(out string typeKey, out string matchId)
        {
            typeKey = null;
            matchId = null;
            
            return false;
        }

        public static void AskRetrieveAndSendLogFile()
        {
            // A null result means there is nothing to report; any other string is shown to the
            // user in a modal.
            void OkAction()
            {
                string mustShowMessage = RetrieveAndSendLogFile();
                
                if (mustShowMessage != null)
                    ModalsManager.StaticDisplayAskModal(mustShowMessage, true);
            }
            
            // On mobile, the user first confirms a modal explaining that an email with the log
            // attached will be created, and OkAction runs only on confirmation. On desktop it runs
            // straight away.
            if (PlatformTool.IsMobile)
            {
                string message = TextTool.MakeBold("Un email va être créé avec le log en pièce " +
                    "jointe.\n//Décrivez brièvement votre problème// et envoyez l'email tel quel.\n" +
                    "Nous vous répondrons dans les plus brefs délais.");
                ModalsManager.StaticDisplayAskModal("Log", message, "OK", OkAction, true, true);
            }
            else
                OkAction();
        }
        
        /// <summary>
        /// Returns a message for the user, or null. On mobile it checks the log folder, then the
        /// log file, then composes an email with the file attached, turning any exception into a
        /// French error message. On desktop it returns whatever OSFileOpener.OpenFolder returns for
        /// the log folder and file.
        /// </summary>
        private static string RetrieveAndSendLogFile()
        {
            if (PlatformTool.IsMobile)
            {
                string mustShowMessage;
    
                if (FileTool.DoesFolderExist(BasePaths.LogDirectoryPath))
                {
                    if (FileTool.DoesFileExist(FileTool.LogFilePath))
                    {
                        try { mustShowMessage = EmailComposer.ComposeEmail("app@renneto.fr", "Log", FileTool.LogFilePath); }
                        catch (Exception exc)
                        {
                            mustShowMessage = "Impossible de rédiger un email. Vérifiez qu'une application d'email est bien installée.\n" +
                                "Erreur : " + exc.Message;
                        }
                    }
                    else
                        mustShowMessage = "Le fichier log n'existe pas.";
                }
                else
                    mustShowMessage = "Le dossier n'existe pas.";
    
                return mustShowMessage;
            }
            
            return OSFileOpener.OpenFolder(BasePaths.LogDirectoryPath, FileTool.LogFilePath);
        }
        
        public virtual void SendDgNotificationPush(IServer server, DgNotificationType type, string playerId,
            IEnumerable<string> tokens, int matchId, string opponentName, GlobalGameSettings settings,
            GameResultType? result, bool? forfeit, bool? isMyTurn = null)
        {
            // The base implementation asserts that it is never reached, so only overriding
            // subclasses should receive this call.
            AssertTool.ShouldNotBeCalled();
        }

        public static void OpenNewVersionPage()
        {
            void OkAction()
            {
                OpenWebPage("https://www.renneto.fr/logiciels.php");
                CloseApp();
            }
            
            // Mobile goes straight to the store page without a prompt. Desktop asks for
            // confirmation first, because OkAction closes the app right after opening the download
            // page.
            if (PlatformTool.IsMobile)
                OpenStorePage();
            else
            {
                ModalsManager.StaticDisplayAskModal("Mise à jour", "ClassiJeu" +
                    " //doit être fermé pour être mis à jour//.\n\nEn cliquant sur 'Mettre à jour', " +
                    "ClassiJeu" + " sera fermé et la page de Téléchargement de la RenneTo sera ouverte.\n" +
                    "Cliquez sur l'image '" + "ClassiJeu" + "' afin de télécharger la nouvelle version, puis " +
                    "installez-là.", "Mettre à jour", OkAction, true);
            }
        }

        private static void OpenStorePage()
        {
            // The package id is a fixed prefix followed by the lowercased app name.
            OpenWebPage("https://play.google.com/store/apps/details?id=fr.renneto." + "ClassiJeu".ToLower());
        }
    }
}
