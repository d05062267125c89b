/*
 * Catalog entry for a character, adding nothing to the shared catalog fields.
 */
using JsonSubTypes;
using Newtonsoft.Json;
using UnityEngine;

public class CharacterItem : CatalogItem
{
}
