/// <summary>
/// The server's lightweight record of a mob (CBasicNPC) or another player (CBasicPC): who it is,
/// and whom it is attacking.
/// </summary>
internal interface IBasicEntity
{
	int ServerID { get; }
	CCharacter.CHARACTER_TYPE CharacterType { get; }
	int AttackTargetID { get; set; }
	CCharacter.CHARACTER_TYPE AttackTargetType { get; set; }
}
