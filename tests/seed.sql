-- Test rows: client T1; t1 sends to T1's members t1, t2 (tokens tokA, tokB, known to the LINE stand-in) and t3
-- (a token it does not know); t4 is not in T1; t5 is in T1 with no token; t6 has no menu right.
INSERT INTO "LINE_clientdoc" VALUES ('T1', '測試客戶') ON CONFLICT DO NOTHING;
INSERT INTO "SYS_userdat" ("USER_ID", "CANCEL", "Client_ID") VALUES ('t1', 'N', 'T0,T1'), ('t2', 'N', 'T1'), ('t3', 'N', 'T1'),
  ('t4', 'N', 'T0'), ('t5', 'N', 'T1'), ('t6', 'N', 'T1') ON CONFLICT DO NOTHING;
INSERT INTO "SYS_usermenu" VALUES ('t1', 'HQ_LineNotify'), ('t4', 'HQ_LineNotify'), ('t5', 'HQ_LineNotify') ON CONFLICT DO NOTHING;
INSERT INTO "LineNotify" ("Client_ID", "CREATE_ID", "access_token") VALUES ('T1', 't1', 'tokA'), ('T1', 't2', 'tokB'),
  ('T1', 't3', 'tokX') ON CONFLICT DO NOTHING;
