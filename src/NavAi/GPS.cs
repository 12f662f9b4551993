/*
 * Asks the game for the next route instruction toward a destination and packs it into a
 * NavigationInfo. GetTurn calls a native function by hash with the destination coordinates and
 * three output arguments. It reads the first output as the turn code and the third as the
 * distance. Any exception yields null, which Main treats as no data for that cycle.
 */
using GTA.Math;
using GTA.Native;
using System;

namespace NavAi
{
    public class GPS
    {
        public NavigationInfo GetTurn(Vector3 dest)
        {
            try
            {
                using (var turnOutput = new OutputArgument())
                using (var unusedOutput = new OutputArgument())
                using (var distanceOutput = new OutputArgument())
                {
                    // The call's int return value is discarded; only the output arguments are
                    // read.
                    Function.Call<int>(
                        (Hash)0xF90125F1F79ECDF8,
                        dest.X,
                        dest.Y,
                        dest.Z,
                        false,
                        turnOutput,
                        unusedOutput,
                        distanceOutput
                    );
                    
                    int turn = turnOutput.GetResult<int>();
                    float distance = distanceOutput.GetResult<float>();
                    
                    NavigationInfo info = new NavigationInfo();
                    info.Turn = turn;
                    info.Distance = distance;
                    return info;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
