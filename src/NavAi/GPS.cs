using GTA.Math;
using GTA.Native;
using System;

namespace NavAi
{
    public class GPS
    {

        public GPS()
        {
            
        }
        /// <summary>
        /// Returns null if the native call throws; callers skip that reading.
        /// </summary>
        public NavigationInfo GetTurn(Vector3 dest)
        {
            try
            {
                using (var a = new OutputArgument())
                using (var b = new OutputArgument())
                using (var c = new OutputArgument())
                {
                    int result = Function.Call<int>(
                        (Hash)0xF90125F1F79ECDF8,
                        dest.X,
                        dest.Y,
                        dest.Z,
                        false,
                        a,
                        b,
                        c
                    );
                    
                    // Only the first and third outputs are used: the first as the turn code, the
                    // third as the distance.
                    int  turn = a.GetResult<int>();
                    float distance = c.GetResult<float>();
                    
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
