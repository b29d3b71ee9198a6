using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Pet battle: the pet cards show a pet's evolution line from the shipped pet list; the arena's ability inspect shows an ability.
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

        // The arena's ability inspect shows a stun's rounds as the other timed abilities do: Sparkbeetle's Flash stuns 1 round
        // (its cooldown is 3).
        [Fact]
        public void TheAbilityInspectShowsAStunsDuration()
        {
            var pets = new GameObject("PetBattlePets").AddComponent<PetBattlePetsXML>();
            pets.ReadDescriptionXml(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "PetBattlePets.xml")));
            var inspect = new GameObject("AbilityInspect").AddComponent<UIPetBattleArenaAbilityInspect>();
            inspect.gameObject.SetActive(false);   // its widgets wake as the scene fills them
            MethodInfo widget = typeof(ConfirmationWindowTests).GetMethod("Widget", BindingFlags.Static | BindingFlags.NonPublic);
            foreach (FieldInfo f in typeof(UIPetBattleArenaAbilityInspect).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => typeof(UIBaseComponent).IsAssignableFrom(f.FieldType)))
                f.SetValue(inspect, widget.MakeGenericMethod(f.FieldType).Invoke(null, new object[] { new GameObject(f.Name) { transform = { parent = inspect.transform } } }));
            PetBattlePetsXML.PetBattlePet sparkbeetle = pets.PetBattlePetsDictionary[5002];

            inspect.SetupAbilityInspect(sparkbeetle, sparkbeetle.abilities[1]);

            var rounds = (UILabel)typeof(UIPetBattleArenaAbilityInspect).GetField("_mainAbilityCooldown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(inspect);
            Assert.Equal("1", rounds.Content.text);
            Object.DestroyImmediate(inspect.gameObject);
            Object.DestroyImmediate(pets.gameObject);
        }
    }
}
