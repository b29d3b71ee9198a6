using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Pet battle: the pet cards show a pet's evolution line from the shipped pet list.
    [Collection("Engine")]
    public class PetBattlePetsTests
    {
        [Theory]
        [InlineData(5002, "5001 5002 5003")]  // lower and higher tiers around the pet
        [InlineData(5103, "5101 5102 5103")]
        [InlineData(9999, "")]                // not a battle pet
        public void EvolutionFamilyRunsLowestTierFirst(int itemId, string expected)
        {
            var pets = new GameObject("PetBattlePets").AddComponent<PetBattlePetsXML>();
            pets.ReadDescriptionXml(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "PetBattlePets.xml")));

            var family = pets.GetPetEvolutionFamily(itemId);

            Assert.Equal(expected, string.Join(" ", family.Select(p => p.itemId)));
            Object.DestroyImmediate(pets.gameObject);
        }
    }
}
