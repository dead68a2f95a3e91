-- Master data of the game server stand-in: the tables and columns that the client's SQL reads
-- (UnitManager, StoreManager, TipManager), with the plainest rows that let every job run.
CREATE TABLE Attribution (attributionId integer PRIMARY KEY, attributionName text);
INSERT INTO Attribution VALUES (1, 'Fire'), (2, 'Wind'), (3, 'Water'), (4, 'Light'), (5, 'Dark');

CREATE TABLE ArmType (armTypeId integer PRIMARY KEY, armTypeName text);
INSERT INTO ArmType VALUES (1, 'Sword'), (2, 'Spear'), (3, 'Bow'), (4, 'Staff'), (5, 'Axe');

CREATE TABLE GrowthType (growthTypeId integer PRIMARY KEY, growthTypeName text, growthCorrectionBound integer);
INSERT INTO GrowthType VALUES (1, 'Early', 150), (2, 'Late', 200);

CREATE TABLE TacticAttackType (tacticAttackTypeId integer PRIMARY KEY, tacticAttackTypeName text, tacticAttackTypeEffect text,
  tacticBaseNum integer, tacticBasePoint text, tacticTargetStatus text, tacticEffectiveNum integer, tacticOffsetDirection integer, tacticRange integer);
INSERT INTO TacticAttackType VALUES
  (1, 'Attack up', 'Raises attack', 10, '%', 'attack', 3, 0, 1),
  (2, 'Heal', 'Restores hp', 20, '%', 'hp', 1, 0, 1),
  (3, 'Guts', 'Gives guts', 1, '', 'guts', 1, 0, 1);

CREATE TABLE TacticType (tacticTypeId integer PRIMARY KEY, tacticTypeName text, tacticAttackTypeId integer, attributionId integer);
INSERT INTO TacticType VALUES (1, 'Blaze', 1, 1), (2, 'Breeze', 2, 2), (3, 'Tide', 3, 3);

CREATE TABLE TacticRarity (tacticRarityId integer PRIMARY KEY, tacticRarityName text, strengtheningBound integer);
INSERT INTO TacticRarity VALUES (1, 'N', 10), (2, 'R', 15);

CREATE TABLE Tactic (tacticId integer PRIMARY KEY, tacticTypeId integer, tacticRarityId integer);
INSERT INTO Tactic VALUES (1, 1, 1), (2, 2, 1), (3, 3, 2);

CREATE TABLE UnitType (unitTypeId integer PRIMARY KEY, unitTypeName text, growthTypeId integer, attributionId integer, armTypeId integer,
  tacticTypeId integer, description text);
INSERT INTO UnitType VALUES
  (1, 'Knight', 1, 1, 1, 1, 'A knight.'),
  (2, 'Lancer', 2, 2, 2, 2, 'A lancer.'),
  (3, 'Archer', 1, 3, 3, 3, 'An archer.'),
  (4, 'Mage', 2, 4, 4, 1, 'A mage.'),
  (5, 'Warrior', 1, 5, 5, 2, 'A warrior.'),
  -- the gacha-only units' own types: the gacha list reads Gacha.unitId as a unit type id, the draw as a unit id
  (12, 'Paladin', 2, 2, 2, 2, 'A paladin.'),
  (13, 'Ranger', 1, 3, 3, 3, 'A ranger.'),
  (14, 'Sage', 2, 4, 4, 1, 'A sage.'),
  (15, 'Berserker', 1, 5, 5, 2, 'A berserker.');

CREATE TABLE UnitRarity (unitRarityId integer PRIMARY KEY, unitRarityName text, levelBound integer, star integer, arousalBound integer,
  accessoryEquipmentBound integer);
INSERT INTO UnitRarity VALUES (1, 'N', 20, 1, 5, 1), (2, 'R', 30, 2, 5, 1), (3, 'SR', 40, 3, 5, 2), (4, 'SSR', 50, 4, 5, 2), (5, 'UR', 60, 5, 5, 3);

CREATE TABLE Arm (armId integer PRIMARY KEY, armRange text, armRangeNum integer);
INSERT INTO Arm VALUES (1, '0_1|1_0|0_-1|-1_0', 4), (2, '0_1|0_2', 2), (3, '1_1|-1_1|1_-1|-1_-1', 4);

CREATE TABLE Unit (unitId integer PRIMARY KEY, unitTypeId integer, unitRarityId integer, armId integer, evolution integer, hp integer,
  attack integer, questSortOrder integer, adventSortOrder integer, boss integer, defaultParty integer);
INSERT INTO Unit VALUES
  -- the default party
  (1, 1, 1, 1, 0, 100, 20, 0, 0, 0, 1),
  (2, 2, 1, 2, 0, 90, 22, 0, 0, 0, 1),
  (3, 3, 1, 3, 0, 80, 25, 0, 0, 0, 1),
  (4, 4, 1, 1, 0, 85, 24, 0, 0, 0, 1),
  -- quest units
  (5, 5, 1, 2, 0, 10, 18, 1, 0, 0, 0),
  (6, 1, 2, 1, 0, 150, 30, 2, 0, 1, 0),
  (7, 2, 3, 2, 0, 200, 40, 3, 0, 0, 0),
  (8, 3, 4, 3, 0, 260, 52, 4, 0, 0, 0),
  (9, 4, 5, 1, 0, 330, 66, 5, 0, 1, 0),
  -- advent units
  (10, 5, 3, 2, 0, 220, 44, 0, 1, 1, 0),
  (11, 1, 4, 3, 0, 280, 56, 0, 2, 0, 0),
  -- gacha-only units
  (12, 12, 2, 1, 0, 160, 32, 0, 0, 0, 0),
  (13, 13, 3, 2, 0, 210, 42, 0, 0, 0, 0),
  (14, 14, 4, 3, 0, 270, 54, 0, 0, 0, 0),
  (15, 15, 5, 1, 0, 340, 68, 0, 0, 0, 0),
  -- the training quest's unit (BattleTrainingTypeView)
  (5550, 5, 1, 1, 0, 60, 10, 0, 0, 0, 0);

CREATE TABLE QuestMaxLevel (questMaxLevel integer);
INSERT INTO QuestMaxLevel VALUES (10);

CREATE TABLE GachaType (gachaTypeId integer PRIMARY KEY, gachaTypeName text, bannarUrl text, gachaDesctiption text, hideFlag integer,
  marketRateGroupId integer, rewardGroupId integer, startTime integer, endTime integer);
INSERT INTO GachaType VALUES (1, 'Normal scout', 'banner_1', 'Units of every rarity.', 0, 1, 1, 1420070400, 4102444800);

CREATE TABLE Gacha (unitId integer, gachaTypeId integer, objectTypeId integer, pId integer, totalAbsOdds real);
INSERT INTO Gacha VALUES (12, 1, 1, 12, 40.0), (13, 1, 1, 13, 70.0), (14, 1, 1, 14, 90.0), (15, 1, 1, 15, 100.0);

CREATE TABLE MysteryPack (packId integer PRIMARY KEY, packName text, icon text, price integer, gold integer, goldNum integer, food integer,
  foodNum integer, sMedal integer, medal integer, ruby integer, bCoin integer, charaId integer, bonusFlag integer, hideFlag integer);
INSERT INTO MysteryPack VALUES
  (1, 'Ruby pack', 'icon_ruby', 120, 0, 0, 0, 0, 0, 0, 10, 0, 0, 0, 0),
  (2, 'Starter pack', 'icon_starter', 360, 1, 5000, 1, 3000, 0, 100, 30, 0, 13, 1, 0);

-- tipId holds the type's id again, under the name the client's TipType entity reads it by
CREATE TABLE TipType (tipTypeId integer PRIMARY KEY, tipId integer, tipTypeName text);
INSERT INTO TipType VALUES (1, 1, 'Basics'), (2, 2, 'Quests'), (3, 3, 'Scout'), (4, 4, 'Battle'), (5, 5, 'Battle skills');

CREATE TABLE Tip (tipId integer PRIMARY KEY, tipTypeId integer, tipName text, content text, modalTypeId integer);
INSERT INTO Tip VALUES
  (5, 1, 'Home', 'Collect gold and food on the home screen.', 1),
  (8, 2, 'Quests', 'Clear quests to earn rewards.', 1),
  (13, 3, 'Scout', 'Scout new units with rubies.', 1),
  (17, 4, 'Battle', 'Line up units and attack together.', 1),
  (20, 2, 'Combos', 'Chain attacks for combo rewards.', 1),
  (24, 5, 'Skills', 'Each unit has a tactic skill.', 1);
