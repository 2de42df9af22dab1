/// <summary>
/// Event payload that carries one Pet, set through its constructor.
/// </summary>
public struct  PetTrainingModifyEvent
{
    public Pet Pet;

    public PetTrainingModifyEvent(Pet pet)
    {
        Pet = pet;
    }
}
