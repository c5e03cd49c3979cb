/*
 * Holds one racer's race state: checkpoints, place, lap and progress. Place locks once the racer
 * has finished, and maxProgress keeps the highest progress seen.
 */
using UnityEngine;

class KartEntity
{
    internal float totalProgress {get;private set;}
    internal float maxProgress {get;private set;}

    internal string name;
    internal float progress;
    internal bool hasFinished;
    internal int realCheckpoint;
    internal int validCheckpoint;
    internal KartInputStatus status;
    internal KartBuild build;
    
    internal int place {get;private set;}
    internal int lap {get;private set;}

    internal int kartIndex;
    
    
    public KartEntity()
    {
        ClearMaxProgress();
    }
    

    internal void SetPlace(int place){
        // Setting the same place is accepted even after finishing; only a change is refused and
        // logged.
        if(place != this.place){
            if(hasFinished){
                UnityEngine.Debug.LogError("Tried to change place when it has finished! " + this.place + " to " + place);
                return;
            }
            this.place = place;
        }
    }
    
    internal void SetLap(int lap){
        this.lap = lap;
    }

    internal void SetTotalProgress(float progress){
        totalProgress = progress;
        // ClearMaxProgress sets maxProgress to -999, so the first progress above that is recorded.
        // Lower values after that leave it unchanged.
        if(progress > maxProgress){
            maxProgress = progress;
        }
    }
    internal void ClearMaxProgress(){
        maxProgress = -999;
    }
}
