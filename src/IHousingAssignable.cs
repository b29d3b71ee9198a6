/*
 * Lets an object receive a server HousingItem through SetHousingItem.
 */
using A2m.Server;

public interface IHousingAssignable
{
    void SetHousingItem(HousingItem item);
}
