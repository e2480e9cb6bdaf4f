-- Stand-in for Holdem Manager's PostgreSQL database: only the tables and columns
-- that the queries in src/HALHUD.cs read, typed as the code reads them. No rows.

CREATE TABLE player (
    id_player integer PRIMARY KEY,
    player_name text NOT NULL
);

CREATE TABLE holdem_table (
    id_table integer PRIMARY KEY,
    table_name text NOT NULL
);

CREATE TABLE holdem_table_session_summary (
    id_session integer PRIMARY KEY,
    id_table integer NOT NULL REFERENCES holdem_table,
    id_limit integer NOT NULL
);

CREATE TABLE holdem_hand_player_statistics (
    id_hand bigint NOT NULL,
    id_player integer NOT NULL REFERENCES player,
    id_session integer NOT NULL REFERENCES holdem_table_session_summary,
    id_limit integer NOT NULL,
    date_played timestamp NOT NULL,
    flg_vpip boolean NOT NULL,
    cnt_p_raise integer NOT NULL,
    PRIMARY KEY (id_hand, id_player)
);

CREATE TABLE holdem_hand_player_detail (
    id_hand bigint NOT NULL,
    id_player integer NOT NULL REFERENCES player,
    seat integer NOT NULL,
    PRIMARY KEY (id_hand, id_player)
);
