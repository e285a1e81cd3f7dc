/*
 * Plays short alert sounds for game events. Each public method passes its Inspector-assigned
 * AudioSource to one shared helper. The helper ignores an unassigned source and plays only when
 * the alert-sound option is enabled. The option is read on every call, so a change takes effect on
 * the next sound.
 */
using Tools;
using UnityEngine;

namespace Managers.Game
{
    public class AudioManager : MonoBehaviour
    {
        public AudioSource invitationNotificationAudioSource;
        public AudioSource myTurnAudioSource;
        public AudioSource noMoreLettersAudioSource;
        public AudioSource roomJoinedAudioSource;
        public AudioSource roomLeftAudioSource;
        public AudioSource newMessageAudioSource;
        public AudioSource newOverlayMessageAudioSource;
        public AudioSource bellAudioSource;
        public AudioSource endTimeAlertAudioSource;


        public void TryPlayInvitationNotificationSound()
        {
            TryPlayAlertSound(invitationNotificationAudioSource);
        }

        public void TryPlayMyTurnSound()
        {
            TryPlayAlertSound(myTurnAudioSource);
        }

        public void TryPlayNoMoreLettersSound()
        {
            TryPlayAlertSound(noMoreLettersAudioSource);
        }

        public void TryPlayRoomJoinedSound()
        {
            TryPlayAlertSound(roomJoinedAudioSource);
        }

        public void TryPlayRoomLeftSound()
        {
            TryPlayAlertSound(roomLeftAudioSource);
        }

        public void TryPlayNewMessageSound()
        {
            TryPlayAlertSound(newMessageAudioSource);
        }

        public void TryPlayNewOverlayMessageSound()
        {
            TryPlayAlertSound(newOverlayMessageAudioSource);
        }

        public void TryPlayBellSound()
        {
            TryPlayAlertSound(bellAudioSource);
        }

        public void TryPlayEndTimeAlertSound()
        {
            TryPlayAlertSound(endTimeAlertAudioSource);
        }

        private static void TryPlayAlertSound(AudioSource source)
        {
            // Unity's overloaded equality also treats a destroyed AudioSource as null, so a
            // removed source is skipped rather than throwing.
            if (source == null) return;
            var isAlertEnabled = OptionsTool.IsOptionEnabled(Managers.Menus.OptionsMenuItem.EnableAlertsSound);
            if (isAlertEnabled)
            {
                source.Play();
            }
        }
    }
}
