/*
 * Derives from Singleton<StatSender> and holds public counters for restarts, undos and moves.
 */
using PetPumpkin;
using UnityEngine;

public class StatSender : Singleton<StatSender>
{
    public int totalRestarts;
    public int totalUndos;
    public int totalMoves;
    public void SendLevelSuccessStatistic(int level, float timeToComplete)
    {
    }

    public void SendCompletedAllLevels()
    {
    }

    public void FollowedLink()
    {
    }
}
