/*
 * Turns a stream of turn codes and distances into spoken prompts. Update ignores codes that have
 * no clip and clears the distance flags whenever the code changes. HandleDistance then plays at
 * most one clip per call: the turn prompt when close, otherwise the 100, 300 or 500 threshold just
 * crossed since the previous reading. Each threshold fires once per turn code, and the straight
 * prompt fires once until the code moves away from straight.
 */
using System;


namespace NavAi
{
    public class NavigationManager
    {
        private readonly AudioPlayer audio = new AudioPlayer();

        private int lastTurn = -1;
        /// <summary>
        /// float.MaxValue makes the first reading after a reset count as crossing any threshold
        /// above it; for example, a first reading of 250 plays the 300 clip.
        /// </summary>
        private float lastDistance = float.MaxValue;

        private bool announced500;
        private bool announced300;
        private bool announced100;
        private bool announcedTurn;
        
        private bool isContinueStraightAnnounced = false;
        
        public bool HasPreviousTurn => lastTurn != -1;
        public void Update(NavigationInfo info, float speed)
        {
            if (info == null)
                return;

            if (!IsAnnouncedTurn(info.Turn))
                return;
            
            // This is checked before lastTurn is overwritten, so leaving straight re-arms the
            // straight prompt for the next straight stretch.
            if (lastTurn == 2 && info.Turn != 2)
            {
                isContinueStraightAnnounced = false;
            }
            
            if (info.Turn != lastTurn)
            {
                lastTurn = info.Turn;
                ResetDistanceAnnouncements();
            }

            HandleDistance(info, speed);

            // Stored after HandleDistance so each threshold test compares the previous reading
            // with the current one.
            lastDistance = info.Distance;
        }

        private void HandleDistance(NavigationInfo info, float speed)
        {
            string turnName = GetTurnName(info.Turn);

            if (turnName == null)
                return;
            
            if (info.Turn == 2 && isContinueStraightAnnounced)
                return;

            bool hasDistanceClips =
                turnName == "turn_left" ||
                turnName == "turn_right" ||
                turnName == "u_turn";
            
            // Clamping speed to 0.1 avoids division by zero when stopped. At a distance of 40 and
            // a speed of 30, eta is 1.33, so the turn prompt plays before the 30 mark is reached.
            float eta = info.Distance / Math.Max(speed, 0.1f);
            
            if (!announcedTurn && (info.Distance <= 30f || eta <= 1.5f))
            {
                announcedTurn = true;
                audio.Play(turnName);

                if (info.Turn == 2)
                    isContinueStraightAnnounced = true;

                return;
            }
            
            // Thresholds are tried nearest first, and each branch returns, so one jump across
            // several plays only the closest. From 600 to 80, the 100 clip plays; lastDistance
            // then becomes 80, so the 300 and 500 clips never play for this turn.
            if (!announced100 && lastDistance > 100f && info.Distance <= 100f)
            {
                announced100 = true;
                audio.Play(hasDistanceClips ? turnName + "_100" : turnName);

                if (info.Turn == 2)
                    isContinueStraightAnnounced = true;

                return;
            }
            
            if (!announced300 && lastDistance > 300f && info.Distance <= 300f)
            {
                announced300 = true;
                audio.Play(hasDistanceClips ? turnName + "_300" : turnName);

                if (info.Turn == 2)
                    isContinueStraightAnnounced = true;

                return;
            }
            
            if (!announced500 && lastDistance > 500f && info.Distance <= 500f)
            {
                announced500 = true;
                // u_turn has no 500 variant here and plays its plain clip at that distance.
                string audioFile = turnName == "u_turn" ? turnName : (hasDistanceClips ? turnName + "_500" : turnName);
                audio.Play(audioFile);

                if (info.Turn == 2)
                    isContinueStraightAnnounced = true;
            }
        }

        /// <summary>
        /// Must accept the same codes that GetTurnName maps; a rejected code never changes lastTurn
        /// or the flags.
        /// </summary>
        private bool IsAnnouncedTurn(int turn)
        {
            switch (turn)
            {
                case 1:  // Return
                case 2:  // Straight
                case 3:  // TurnLeft
                case 4:  // TurnRight
                case 7: // ExitTheHighway
                case 8: // UTurn
                    return true;

                default:
                    return false;
            }
        }

        private string GetTurnName(int turn)
        {
            switch (turn)
            {
                case 1: return "return";
                case 2: return "straight";
                case 3: return "turn_left";
                case 4: return "turn_right";
                case 7: return "exit_the_highway";
                case 8: return "u_turn";
                default: return null;
            }
        }

        /// <summary>
        /// Called on every change of turn code as well as on Reset, so each new instruction gets
        /// its own full set of prompts.
        /// </summary>
        private void ResetDistanceAnnouncements()
        {
            announced500 = false;
            announced300 = false;
            announced100 = false;
            announcedTurn = false;
            
            lastDistance = float.MaxValue;
        }

        public void PlayCalculating() => audio.Play("calculating");
        public void PlayReCalculating() => audio.Play("re_calculating");
        public void PlayArrived() => audio.Play("arrived");

        public void Reset()
        {
            lastTurn = -1;
            isContinueStraightAnnounced = false;
            ResetDistanceAnnouncements();
        }
    }
}
