/*
 * Implements the leaderboard data calls on top of the SWIM social SDK. Each method creates an ask
 * from SocialSDK.Instance, sets its inputs, subscribes a completion handler and then starts
 * execution, so the caller's callback runs only when the ask finishes. Native result arrays are
 * read through per-element copies that are disposed by using blocks. When a tournament or score
 * ask fails, it sets a Crashlytics key and logs before reporting false with a null or -1 payload.
 * SetScore passes the ask's success flag straight through.
 */
using Swim.Social;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SWIMLeaderboardData : ILeaderboardData
{
	public void GetTournaments(Action<bool, List<TournamentData>> response)
	{
		ListTournamentsAsk swimAsk = SocialSDK.Instance.CreateAsk<ListTournamentsAsk>();
		swimAsk.OnFinished += (finished) =>
		{
			if (swimAsk.Result_Succeded)
			{
				using (var tr = swimAsk.Result_Tournaments)
				{
					List<TournamentData> list = new List<TournamentData>();
					for (int i = 0; i < swimAsk.Result_Tournaments.Length; ++i)
					{
						// Each element is copied into a managed TournamentData, and the native
						// copy is disposed at the end of each iteration.
						using (var tourData = swimAsk.Result_Tournaments.GetArrayElementCopy(i))
						{
							list.Add(new TournamentData(tourData));
						}
					}
					response(true, list);
				}
			}
			else
			{
                CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                CrashlyticsHelper.Log("SWIMLeaderboardData - GetTournamentsAsk failure");
				response(false, null);
			}
		};
		swimAsk.StartExecution();
	}

	public void GetLeaderboardId(int tournamentId, Action<bool, int> response)
	{
		GetPlayerTournamentsAsk swimAsk = SocialSDK.Instance.CreateAsk<GetPlayerTournamentsAsk>();
		swimAsk.OnFinished += (finished) =>
		{
			if (swimAsk.Result_Succeded)
			{
				using (var tr = swimAsk.Result_Tournaments)
				{
					for (int i = 0; i < swimAsk.Result_Tournaments.Length; ++i)
					{
						using (var tData = swimAsk.Result_Tournaments.GetArrayElementCopy(i))
						{
							// Picks the first tournament with the requested id that also has a
							// non-negative board id. Returning from inside the using blocks still
							// disposes both the element copy and the array.
							if (tData.Id == tournamentId && tData.BoardId >= 0)
							{
								int leaigueId = (tData.LeaguesCount > 0 ? tData.GetLeagueAtIndex(0).Id : -1);

								response(true, tData.BoardId);
								return;
							}
						}
					}
					// No match still counts as a successful call, so only the -1, not the flag,
					// shows that no board was found.
					response(true, -1);
				}
			}
			else
			{
                CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                CrashlyticsHelper.Log("SWIMLeaderboardData - GetPlayerTournnamentAsk failure");
				response(false, -1);
			}
		};
		swimAsk.StartExecution();
	}

	public void JoinTournament(int tournamentId, int leagueId, Action<bool, int> response)
	{
		JoinTournamentAsk joinAsk = SocialSDK.Instance.CreateAsk<JoinTournamentAsk>();
		joinAsk.TournamentID = tournamentId;
		joinAsk.LeagueID = leagueId;
		joinAsk.OnFinished += (askFinished) =>
		{
			if (joinAsk.Result_Succeded)
			{
				// On success the callback receives the joined tournament's board id, not a
				// tournament or league id.
				response(true, joinAsk.Result_Tournament.BoardId);
			}
			else
			{
                CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                CrashlyticsHelper.Log("SWIMLeaderboardData - JoinTournamentAsk failure");
				response(false, -1);
			}
		};
		joinAsk.StartExecution();
	}

	public void SetScore(int leaderboardId, int score, Action<bool> response)
	{
		SetSingleScoreAsk ask = SocialSDK.Instance.CreateAsk<SetSingleScoreAsk>();
		// These are unchecked casts, so a negative score or id wraps to a large unsigned value;
		// e.g. -1 becomes 4294967295.
		ask.Score = (uint)score;
		ask.BoardKey = (uint)leaderboardId;
		ask.OnFinished += (finished) =>
		{
			response(ask.Result_Succeded);
		};

		ask.StartExecution();
	}

	public void GetScores(int leaderboardId, int firstPosition, int lastPosition, Action<bool, List<PlayerRecord>> response)
	{
		GetScoresAsk ask = SocialSDK.Instance.CreateAsk<GetScoresAsk>();
		// Sends firstPosition and lastPosition - firstPosition as strings; e.g. first 1 and last
		// 10 send "1" and "9".
		ask.RequestCollection.RequestRange((byte)1, firstPosition.ToString(), (lastPosition - firstPosition).ToString(), new[] { leaderboardId });
		ask.OnFinished += (finished) =>
		{
			bool scoresReceived = false;
			if (ask.Result_Status)
			{
				using (var sr = ask.Result_ScoreResponses)
				{
					for (int i = 0; i < ask.Result_ScoreResponses.Length; ++i)
					{
						using (var response1 = ask.Result_ScoreResponses.GetArrayElementCopy(i))
						{
							using (var bc = response1.GetBoardsCopy())
							{
								for (int o = 0; o < bc.Length; ++o)
								{
									using (var board = bc.GetArrayElementCopy(o))
									{
										// A response can contain boards other than the requested
										// one, and only boards whose key matches are turned into
										// records.
										if (board.BoardKey != leaderboardId)
										{
											continue;
										}
										using (var pc = board.GetPlayerDataCopy())
										{
											List<PlayerRecord> list = new List<PlayerRecord>();
											for (int j = 0; j < pc.Length; ++j)
											{
												using (var player = pc.GetArrayElementCopy(j))
												{
													PlayerRecord record = new PlayerRecord();
													// The name is looked up in the ask's player map by
													// account id, which is cast to int for the search.
													using (var playerData = ask.Result_PlayersMap.SearchForAccountId((int) player.AccountId))
													{
														record.Name = playerData.PlayerName;
													}
													// True only for the row whose account matches the
													// signed-in SDK account.
													record.IsPlayer = player.AccountId == SocialSDK.Instance.AccountID;
													record.Position = (int)player.Position;
													record.Score = (int)player.ScoreValue;
													record.AccountId = player.AccountId;
													list.Add(record);
												}
											}
											// Sorted ascending by position before being handed
											// over; e.g. positions 3, 1, 2 become 1, 2, 3.
											list = list.OrderBy(x => x.Position).ToList();
											scoresReceived = true;
											// Invoked once for each matching board, and
											// scoresReceived records that at least one call has
											// happened.
											response(true, list);
										}
									}
								}
							}
						}
					}
				}
				// The player map is disposed only after every name lookup above has finished.
				ask.Result_PlayersMap.Dispose();

                //Reason for this 'if' statment:
                //    If player is playing on tournaments who is just beginning, 
                //    SWIM doesn't return leaderboard records - neither player's record nor from lowest to highest place.
                //    In such situation when calling server with Ask for records is should return with player record in front
                //    and at least the player's record in table of records, but SWIM doesn't (with this LOG '[Server issue]' in SWIM internal part of
                //    this game).
                //    So this 'if' statement is the way to prevent comparation of two records (and to exit method) that will say something that NullObjectException
                //    is thrown.
                //    It always should return empty list of records, if in situation above when tournament is beginning.
                if (!scoresReceived)
                {
                    // With no matching board nothing was sent above, so this makes the callback
                    // fire once with success and an empty list.
                    response(true, new List<PlayerRecord>());
                }
			}
			else
			{
                CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                CrashlyticsHelper.Log("SWIMLeaderboardData - GetScoresAsk failure");
				response(false, null);
			}
		};
		ask.StartExecution();
	}

	public void GetPlayerScore(int leaderboardId, Action<bool, PlayerRecord> response)
	{
		GetScoresAsk ask = SocialSDK.Instance.CreateAsk<GetScoresAsk>();
		// Requests the signed-in player's own entry on the given board instead of a range.
		ask.RequestCollection.RequestPlayer(1, leaderboardId);
		ask.OnFinished += (finished) =>
		{
			// Stays null when the player has no entry, so success can arrive with a null record;
			// callers must check both values.
			PlayerRecord rec = null;
			if (ask.Result_Status)
			{
				using (var sr = ask.Result_ScoreResponses)
				{
					for (int i = 0; i < ask.Result_ScoreResponses.Length; ++i)
					{
						using (var response1 = ask.Result_ScoreResponses.GetArrayElementCopy(i))
						{
							using (var bc = response1.GetBoardsCopy())
							{
								for (int o = 0; o < bc.Length; ++o)
								{
									using (var board = bc.GetArrayElementCopy(o))
									{
										if (board.BoardKey != leaderboardId)
										{
											continue;
										}
										using (var pc = board.GetPlayerDataCopy())
										{
											for (int j = 0; j < pc.Length; ++j)
											{
												using (var player = pc.GetArrayElementCopy(j))
												{
													if (player.AccountId == SocialSDK.Instance.AccountID)
													{
														rec = new PlayerRecord();
														using (var playerData = ask.Result_PlayersMap.SearchForAccountId((int)player.AccountId))
														{
															rec.Name = playerData.PlayerName;
														}
														rec.IsPlayer = true;
														rec.Position = (int)player.Position;
														rec.Score = (int)player.ScoreValue;
														rec.AccountId = player.AccountId;
														// Leaves only the player loop. The board loops keep
														// running, so a later matching board would replace
														// rec.
														break;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// Disposed after the search and before responding; on failure the map is never
				// touched.
				ask.Result_PlayersMap.Dispose();
				response(true, rec);
			}
			else
			{
                CrashlyticsHelper.SetKeyValue("LiveEventAsksProblems", true);
                CrashlyticsHelper.Log("SWIMLeaderboardData - GetScoresAsk (PP) failure");
				response(false, null);
			}
		};
		ask.StartExecution();
	}
}
