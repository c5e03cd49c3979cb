// Called when a kart in the kart viewer becomes the centred one.
public delegate void CallbackOnCenterCar(int carIndex);
